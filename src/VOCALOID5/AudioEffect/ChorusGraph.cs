/*
 * Draws one sine wave across the control's width, centred vertically, for a chorus-style preview.
 * The amplitude is GphDepth/127 of half the height. The number of cycles is GphRateHz, or
 * 960/GphRateTempo when GphIsTempo is true. Each graph property invalidates the visual, so
 * OnRender rebuilds the whole wave from the current values into per-instance buffers that it
 * reuses.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ralleria.VOCALOID.VOCALOID5.AudioEffect
{
    public class ChorusGraph : Border
    {
        /// <summary>
        /// Shared sample count: 240 samples, with _points holding 239 because sample 0 becomes the
        /// figure's start point.
        /// </summary>
        private static int count = 240;
        private double[] _graphDataX = new double[count];
        private double[] _graphDataY = new double[count];
        private Point[] _points = new Point[count - 1];

        public static readonly DependencyProperty LineBrushProperty =
           DependencyProperty.Register("LineBrush", typeof(SolidColorBrush), typeof(ChorusGraph),
               new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#6c6e6f"))));

        public SolidColorBrush LineBrush
        {
            get => (SolidColorBrush)GetValue(LineBrushProperty);
            set => SetValue(LineBrushProperty, value);
        }

        /// <summary>
        /// Fixed opaque colour for the wave pen.
        /// </summary>
        private SolidColorBrush _sbrush =
         new SolidColorBrush(Color.FromArgb(255, 41, 171, 226));

        public static readonly DependencyProperty GphDepthProperty =
         DependencyProperty.Register("GphDepth", typeof(double), typeof(ChorusGraph),
            new PropertyMetadata(0.0, (d, e) => (d as ChorusGraph).InvalidateVisual()));

        public double GphDepth
        {
            get => (double)GetValue(GphDepthProperty);
            set => SetValue(GphDepthProperty, value);
        }

        public static readonly DependencyProperty GphRateHzProperty =
         DependencyProperty.Register("GphRateHz", typeof(double), typeof(ChorusGraph),
            new PropertyMetadata(0.0, (d, e) => (d as ChorusGraph).InvalidateVisual()));

        public double GphRateHz
        {
            get => (double)GetValue(GphRateHzProperty);
            set => SetValue(GphRateHzProperty, value);
        }

        public static readonly DependencyProperty GphRateTempoProperty =
         DependencyProperty.Register("GphRateTempo", typeof(double), typeof(ChorusGraph),
            new PropertyMetadata(0.0, (d, e) => (d as ChorusGraph).InvalidateVisual()));

        public double GphRateTempo
        {
            get => (double)GetValue(GphRateTempoProperty);
            set => SetValue(GphRateTempoProperty, value);
        }

        public static readonly DependencyProperty GphIsTempoProperty =
         DependencyProperty.Register("GphIsTempo", typeof(bool), typeof(ChorusGraph),
            new PropertyMetadata(true, (d, e) => (d as ChorusGraph).InvalidateVisual()));

        public bool GphIsTempo
        {
            get => (bool)GetValue(GphIsTempoProperty);
            set => SetValue(GphIsTempoProperty, value);
        }

        public ChorusGraph() : base()
        {
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            double rateVal = 0;
            // Tempo mode divides 960 ticks per quarter note by GphRateTempo to get the cycles
            // shown. For example, 480 gives 2 cycles and 1920 gives half a cycle. A value of 0
            // returns early, before the division, so no wave is drawn.
            if (GphIsTempo)
            {
                double rateTempo = GphRateTempo;
                if (0 == rateTempo)
                    return;

                const double quarterNoteTicks = 960.0;
                rateVal = quarterNoteTicks / rateTempo;
            }
            else
            {
                rateVal = GphRateHz;
            }

            int max = 240;
            for (int i = 0; i < max; i++)
            {
                double x, y;
                x = i / (double)max;
                y = 0.0;
                // x runs from 0 to 239/240 of the width. With GphDepth 127 the wave reaches
                // exactly ±1, which is the full half-height.
                y = GphDepth * System.Math.Sin(2 * System.Math.PI * x * rateVal) / 127;

                _graphDataX[i] = x;
                _graphDataY[i] = y;
            }

            Pen wavePen = new Pen()
            {
                Thickness = 2,
                Brush = _sbrush,
            };
            wavePen.Freeze();

            // Starts at the left edge at mid-height, which matches sample 0 because sin(0) is 0.
            Point start = new Point(_graphDataX[0], ActualHeight / 2);
            var streamGeometry = new StreamGeometry();
            using (var context = streamGeometry.Open())
            {
                context.BeginFigure(start, false, false);
                for (int i = 0; i < count - 1; i++)
                {
                    _points[i].X = _graphDataX[i + 1] * ActualWidth;
                    // Y is flipped so positive values plot above the centre line; y = 1 reaches
                    // the top edge.
                    _points[i].Y = (ActualHeight / 2) - (ActualHeight / 2) * _graphDataY[i + 1];
                }
                context.PolyLineTo(_points, true, true);
            }
            // Freezing the finished geometry makes it read-only before it is drawn.
            streamGeometry.Freeze();
            dc.DrawGeometry(null, wavePen, streamGeometry);
        }
    }
}
