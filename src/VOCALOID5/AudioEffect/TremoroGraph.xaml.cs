/*
 * A Border that plots one tremolo waveform across its whole width from depth, rate, rate-mode and
 * shape properties. Any property change invalidates the visual. OnRender samples 240 evenly spaced
 * points over t in [0, 1), computes a sine or square amplitude scaled by depth / 127, and draws
 * the result as a polyline centred vertically, with positive amplitude drawn upward.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ralleria.VOCALOID.VOCALOID5.AudioEffect
{
	public class TremoroGraph : Border
	{
        public static readonly DependencyProperty LineBrushProperty = DependencyProperty.Register(
            "LineBrush",
            typeof(SolidColorBrush),
            typeof(TremoroGraph), new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#6c6e6f"))));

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
        /// Divided by 127, so a depth of 127 reaches the top and bottom edges.
        /// </summary>
        public static readonly DependencyProperty GphAMDepthProperty = DependencyProperty.Register(
            "GphAMDepth",
            typeof(double),
            typeof(TremoroGraph),
            new PropertyMetadata(0.0, (d, e) =>
            {
                var p = d as TremoroGraph;
                p.InvalidateVisual();
            }));

        public double GphAMDepth
        {
            get
            {
                return (double)GetValue(GphAMDepthProperty);
            }
            set
            {
                SetValue(GphAMDepthProperty, value);
            }
        }

        /// <summary>
        /// Number of cycles drawn across the width when GphIsTempo is false.
        /// </summary>
        public static readonly DependencyProperty GphRateHzProperty = DependencyProperty.Register(
            "GphRateHz",
            typeof(double),
            typeof(TremoroGraph),
            new PropertyMetadata(0.0, (d, e) =>
            {
                var p = d as TremoroGraph;
                p.InvalidateVisual();
            }));

        public double GphRateHz
        {
            get
            {
                return (double)GetValue(GphRateHzProperty);
            }
            set
            {
                SetValue(GphRateHzProperty, value);
            }
        }

        /// <summary>
        /// Used as a divisor (960 / tempo) when GphIsTempo is true. A value of zero makes OnRender
        /// draw no waveform.
        /// </summary>
        public static readonly DependencyProperty GphRateTempoProperty = DependencyProperty.Register(
            "GphRateTempo",
            typeof(double),
            typeof(TremoroGraph),
            new PropertyMetadata(0.0, (d, e) =>
            {
                var p = d as TremoroGraph;
                p.InvalidateVisual();
            }));

        public double GphRateTempo
        {
            get
            {
                return (double)GetValue(GphRateTempoProperty);
            }
            set
            {
                SetValue(GphRateTempoProperty, value);
            }
        }

        /// <summary>
        /// When true, each sample takes the sign of the sine, giving a square wave of the same
        /// rate.
        /// </summary>
        public static readonly DependencyProperty GphTypeSquareProperty = DependencyProperty.Register(
            "GphTypeSquare",
            typeof(bool),
            typeof(TremoroGraph),
            new PropertyMetadata(false, (d, e) =>
            {
                var p = d as TremoroGraph;
                p.InvalidateVisual();
            }));

        public bool GphTypeSquare
        {
            get
            {
                return (bool)GetValue(GphTypeSquareProperty);
            }
            set
            {
                SetValue(GphTypeSquareProperty, value);
            }
        }

        /// <summary>
        /// Defaults to true, so GphRateTempo decides the rate unless this is turned off.
        /// </summary>
        public static readonly DependencyProperty GphIsTempoProperty = DependencyProperty.Register(
            "GphIsTempo",
            typeof(bool),
            typeof(TremoroGraph),
            new PropertyMetadata(true, (d, e) =>
            {
                var p = d as TremoroGraph;
                p.InvalidateVisual();
            }));

        public bool GphIsTempo
        {
            get
            {
                return (bool)GetValue(GphIsTempoProperty);
            }
            set
            {
                SetValue(GphIsTempoProperty, value);
            }
        }

        /// <summary>
        /// _points holds one fewer entry than the sample count because sample 0 is replaced by the
        /// figure's start point.
        /// </summary>
        private const int _count = 240;
        private double[] _graphValueX = new double[_count];
        private double[] _graphValueY = new double[_count];
        private Point[] _points = new Point[_count - 1];
        private SolidColorBrush _sbrush = new SolidColorBrush(
                Color.FromArgb(255, 41, 171, 226));

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            var rateHz = 0.0d;
            if (GphIsTempo)
            {
                var tempo = GphRateTempo;
                // Returns before the division, leaving only what base.OnRender drew.
                if (tempo == 0)
                {
                    return;
                }
                // The result is the number of cycles across the width. For example, tempo 120
                // gives 960 / 120 = 8 cycles.
                rateHz = (960 / tempo);
            }
            else
            {
                rateHz = GphRateHz;
            }

            for (int i = 0; i < _count; ++i)
            {
                var t = (double)i / _count;
                var amp = 0.0d;
                // When the sine is exactly 0, as at t = 0, the else branch applies, so that sample
                // takes the negative level.
                if (GphTypeSquare == true)
                {
                        if (Math.Sin(2 * Math.PI * t * rateHz) > 0)
                        {
                            amp = GphAMDepth / 127;
                        }
                        else
                        {
                            amp = -GphAMDepth / 127;
                        }
                }
                else
                {
                    amp = GphAMDepth * Math.Sin(2 * Math.PI * t * rateHz) / 127;
                }
                // Negated because screen y grows downward, so a positive amplitude is drawn above
                // the centre line.
                _graphValueY[i] = -amp;
                _graphValueX[i] = t;
            }

            var pen = new Pen() { Thickness = 2, Brush = _sbrush };
            pen.Freeze();
            // The figure starts at the vertical centre at x = 0 instead of at sample 0's own
            // value.
            var sx = _graphValueX[0] * ActualWidth;
            var sy = new Point(sx, ActualHeight / 2);
            var geometry = new StreamGeometry();
            using (var geometoryContext = geometry.Open())
            {
                geometoryContext.BeginFigure(sy, false, false);
                for (int i = 0; i < _count - 1; ++i)
                {
                    _points[i].X = _graphValueX[i + 1] * ActualWidth;
                    // For example, with ActualHeight 60, depth 127 and a sine peak of 1, the
                    // amplitude is 1 and the stored value is -1, so Y = 30 - 30 = 0, the top edge.
                    _points[i].Y = (ActualHeight / 2) + (ActualHeight / 2) * _graphValueY[i + 1];
                }
                geometoryContext.PolyLineTo(_points, true, true);
            }
            geometry.Freeze();
            dc.DrawGeometry(null, pen, geometry);
        }
    }
}
