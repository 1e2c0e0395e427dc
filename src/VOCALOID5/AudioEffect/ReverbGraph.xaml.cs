/*
 * A Border that draws a simple reverb envelope from three real-valued properties set by
 * Reverb.RedrawGraph. Each property change invalidates the visual so OnRender runs again. OnRender
 * draws a vertical dry-level line at x = 2, then an open right-angled outline from the bottom-left
 * corner up to the top-left corner and down to the bottom-right corner. The left edge comes from
 * the delay, the width from the reverb time and the height from the mix percentage.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ralleria.VOCALOID.VOCALOID5.AudioEffect
{
    public class ReverbGraph : Border
    {
        public static readonly DependencyProperty LineBrushProperty = DependencyProperty.Register(
            "LineBrush",
            typeof(SolidColorBrush),
            typeof(ReverbGraph), new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#6c6e6f"))));

        public SolidColorBrush LineBrush
        {
            get
            {
                return (SolidColorBrush)GetValue(LineBrushProperty);
            }
            set
            {
                SetValue(LineBrushProperty, value);
            }
        }

        /// <summary>
        /// Kept as fields and overwritten on every render instead of being allocated per call.
        /// </summary>
        private Rect _rect;
        private Point[] _points = new Point[2];
        /// <summary>
        /// Shared by both pens in OnRender.
        /// </summary>
        private SolidColorBrush _sbrush = new SolidColorBrush(
                Color.FromArgb(255, 41, 171, 226));

        /// <summary>
        /// Used in OnRender as a percentage, since it is divided by 100. A value of 100 gives the
        /// full height between the margins.
        /// </summary>
        public static readonly DependencyProperty RevGphDryWetProperty = DependencyProperty.Register(
            "RevGphDryWet",
            typeof(double),
            typeof(ReverbGraph),
            new PropertyMetadata(0.0, (d, e) =>
            {
                var p = d as ReverbGraph;
                p.InvalidateVisual();
            }));

        public double RevGphDryWet
        {
            get
            {
                return (double)GetValue(RevGphDryWetProperty);
            }
            set
            {
                SetValue(RevGphDryWetProperty, value);
            }
        }

        /// <summary>
        /// Scaled by 40/200, so every unit moves the outline 0.2 px to the right. For example, 100
        /// gives x = 20.
        /// </summary>
        public static readonly DependencyProperty RevGphDelayTimeProperty = DependencyProperty.Register(
            "RevGphDelayTime",
            typeof(double),
            typeof(ReverbGraph),
            new PropertyMetadata(0.0, (d, e) =>
            {
                var p = d as ReverbGraph;
                p.InvalidateVisual();
            }));

        public double RevGphDelayTime
        {
            get
            {
                return (double)GetValue(RevGphDelayTimeProperty);
            }
            set
            {
                SetValue(RevGphDelayTimeProperty, value);
            }
        }

        /// <summary>
        /// Scaled by (ActualWidth - 40) / 4.8 to get the outline width.
        /// </summary>
        public static readonly DependencyProperty RevGphRevTimeProperty = DependencyProperty.Register(
            "RevGphRevTime",
            typeof(double),
            typeof(ReverbGraph),
            new PropertyMetadata(0.0, (d, e) =>
            {
                var p = d as ReverbGraph;
                p.InvalidateVisual();
            }));

        public double RevGphRevTime
        {
            get
            {
                return (double)GetValue(RevGphRevTimeProperty);
            }
            set
            {
                SetValue(RevGphRevTimeProperty, value);
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            // kMaxX is the horizontal room kept for the delay offset. horizon is a 14 px margin at
            // both the top and the bottom.
            const double kMaxX = 40;
            const double horizon = 14;
            // With ActualHeight 100 and mix 50, baseY = 72 × 0.5 + 14 = 50, so the dry line runs
            // from y 86 up to 50. At mix 100, baseY is 86 and the line has zero length, so the dry
            // line shrinks as the mix rises.
            var baseY = (ActualHeight - (horizon * 2)) * RevGphDryWet / 100 + horizon;
            var pen1 = new Pen() { Thickness = 1, StartLineCap = PenLineCap.Flat, EndLineCap = PenLineCap.Round, Brush = _sbrush };
            pen1.Freeze();
            var geometry1 = new StreamGeometry();
            using (var geometoryContext = geometry1.Open())
            {
                geometoryContext.BeginFigure(new Point(2.0d, ActualHeight - horizon), false, false);
                geometoryContext.LineTo(new Point(2.0d, baseY), true, false);
            }
            geometry1.Freeze();
            dc.DrawGeometry(Background, pen1, geometry1);

            const double maxgraphwidth = 2.0d;

            var graphX = (kMaxX / 200) * RevGphDelayTime;
            // For example, ActualWidth 136 and reverb time 2.4 give (96 / 4.8) × 2.4 = 48 px.
            var graphWidth = ((ActualWidth - kMaxX) / 4.8) * RevGphRevTime;
            var graphHeight = (ActualHeight - (horizon * 2)) * RevGphDryWet / 100;
            _rect.X = graphX;
            _rect.Y = ActualHeight - horizon - graphHeight;
            // Rect's Width and Height setters throw on negative values, so negative results are
            // clamped to zero.
            _rect.Width = Math.Max(0, graphWidth);
            _rect.Height = Math.Max(0, graphHeight);
            // Keeps the outline from starting left of the dry line drawn at x = 2.
            if (_rect.X < maxgraphwidth)
            {
                _rect.X = maxgraphwidth;
            }
            var pen = new Pen() { Thickness = 2, Brush = _sbrush };
            pen.Freeze();
            var geometry = new StreamGeometry();
            using (var geometoryContext = geometry.Open())
            {
                geometoryContext.BeginFigure(_rect.BottomLeft, false, false);
                _points[0] = _rect.TopLeft;
                _points[1] = _rect.BottomRight;
                geometoryContext.PolyLineTo(_points, true, true);
            }
            geometry.Freeze();
            dc.DrawGeometry(null, pen, geometry);
        }
    }
}
