/*
 * Draws one auto-pan modulation waveform, sine or square, with time running from top to bottom and
 * the pan value shown horizontally about the centre. Every Gph property except LineBrush redraws
 * the control when it changes. OnRender works out the number of cycles over the full height either
 * from tempo (960 / GphRateTempo) or directly from GphRateHz. It then samples 240 points into
 * reused arrays and strokes them as a single polyline.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ralleria.VOCALOID.VOCALOID5.AudioEffect
{
    /// <summary>
    /// これはテンポに対する周波数を表示するためのコントロール
    /// </summary>
    public class AutoPanGraph : Border
    {
        #region 依存関係プロパティ
        public SolidColorBrush LineBrush
        {
            get { return (SolidColorBrush)GetValue(LineBrushProperty); }
            set { SetValue(LineBrushProperty, value); }
        }

        public double GphDepth
        {
            get { return (double)GetValue(GphDepthProperty); }
            set { SetValue(GphDepthProperty, value); }
        }

        public double GphRateHz
        {
            get { return (double)GetValue(GphRateHzProperty); }
            set { SetValue(GphRateHzProperty, value); }
        }

        public double GphRateTempo
        {
            get { return (double)GetValue(GphRateTempoProperty); }
            set { SetValue(GphRateTempoProperty, value); }
        }

        public bool GphTypeSquare
        {
            get { return (bool)GetValue(GphTypeSquareProperty); }
            set { SetValue(GphTypeSquareProperty, value); }
        }

        public bool GphIsTempo
        {
            get { return (bool)GetValue(GphIsTempoProperty); }
            set { SetValue(GphIsTempoProperty, value); }
        }

        public static readonly DependencyProperty LineBrushProperty = DependencyProperty.Register(nameof(LineBrush),
            typeof(SolidColorBrush),
            typeof(AutoPanGraph),
            new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#6c6e6f"))));

        /// <summary>
        /// Depth is read on a 0..127 scale: 127 swings the line to the full half-width, and 63.5
        /// reaches a quarter of the width on each side of the centre.
        /// </summary>
        public static readonly DependencyProperty GphDepthProperty = DependencyProperty.Register(nameof(GphDepth),
            typeof(double),
            typeof(AutoPanGraph),
            new PropertyMetadata(0.0, (d, e) =>
            {
                (d as AutoPanGraph).InvalidateVisual();
            }));

        public static readonly DependencyProperty GphRateHzProperty = DependencyProperty.Register(nameof(GphRateHz),
            typeof(double),
            typeof(AutoPanGraph),
            new PropertyMetadata(0.0, (d, e) =>
            {
                (d as AutoPanGraph).InvalidateVisual();
            }));

        public static readonly DependencyProperty GphRateTempoProperty = DependencyProperty.Register(nameof(GphRateTempo),
            typeof(double),
            typeof(AutoPanGraph),
            new PropertyMetadata(0.0, (d, e) =>
            {
                (d as AutoPanGraph).InvalidateVisual();
            }));

        public static readonly DependencyProperty GphTypeSquareProperty = DependencyProperty.Register(nameof(GphTypeSquare),
            typeof(bool),
            typeof(AutoPanGraph),
            new PropertyMetadata(false, (d, e) =>
            {
                (d as AutoPanGraph).InvalidateVisual();
            }));

        public static readonly DependencyProperty GphIsTempoProperty = DependencyProperty.Register(nameof(GphIsTempo),
            typeof(bool),
            typeof(AutoPanGraph),
            new PropertyMetadata(true, (d, e) =>
            {
                (d as AutoPanGraph).InvalidateVisual();
            }));

        #endregion 依存関係プロパティ

        /// <summary>
        /// The sample arrays are allocated once and rewritten on each render.
        /// </summary>
        private static int count = 240;
        private double[] _graphDataX = new double[count];
        private double[] _graphDataY = new double[count];
        /// <summary>
        /// This holds one point fewer than the samples, because sample 0 is used as the figure's
        /// start point.
        /// </summary>
        private Point[] _points = new Point[count - 1];
        /// <summary>
        /// The stroke colour is fixed here and does not come from LineBrush.
        /// </summary>
        private SolidColorBrush _sbrush = new SolidColorBrush(Color.FromArgb(0xFF, 0x29, 0xAB, 0xE2));


        /// <summary>
        /// 描画処理
        /// </summary>
        /// <param name="dc"></param>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            // 周期を求める
            double cyclesPerToplimit = 0;
            if (GphIsTempo)
            {
                double bpmTempo = GphRateTempo;
                // A tempo of 0 would divide by zero, so only the base Border is drawn.
                if (bpmTempo == 0)
                {
                    return;
                }
                // For example, a tempo value of 480 gives 960 / 480 = 2 full cycles over the
                // height.
                cyclesPerToplimit = 960 / bpmTempo;
            }
            else
            {
                // In Hz mode a rate of 0 makes every sine sample 0, which draws a vertical centre
                // line.
                cyclesPerToplimit = GphRateHz;
            }

            // 折れ線グラフの点を作ります
            int max = 240;
            // max must not exceed count, or the writes into the sample arrays would run past their
            // end.
            for (int n = 0; n < max; n++)
            {
                double time = (double)n / (double)max;  // 最小0～最大1
                double value = 0;
                // At time 0, sin is 0 and therefore not > 0, so a square wave starts at -depth.
                if (true == GphTypeSquare)
                {
                    // 矩形波
                    if (System.Math.Sin(System.Math.PI * 2 * time * cyclesPerToplimit) > 0)
                    {
                        value = GphDepth / 127.0;
                    }
                    else
                    {
                        value = -GphDepth / 127.0;
                    }
                }
                else
                {
                    // 正弦波
                    value = GphDepth * System.Math.Sin(System.Math.PI * 2 * time * cyclesPerToplimit) / 127.0;
                }
                _graphDataX[n] = value;
                // A time of 0 becomes Y 1.0, which maps to pixel 0 at the top; sample 239 maps
                // near the bottom.
                _graphDataY[n] = 1.0 - time;
            }

            // 折れ線グラフ
            Pen pen1 = new Pen
            {
                Thickness = 2,
                Brush = _sbrush
            };
            pen1.Freeze();
            var valueBeforeScale = this.ActualHeight - _graphDataY[0] * this.ActualHeight;
            // The figure always starts at the horizontal centre, whatever the first sample's value
            // is.
            var start = new Point(this.ActualWidth / 2.0, valueBeforeScale);
            StreamGeometry storkeGeometry1 = new StreamGeometry();
            using (StreamGeometryContext sgc = storkeGeometry1.Open())
            {
                sgc.BeginFigure(start, false, false); // 塗りつぶししない
                for (int n = 0; n < count - 1; n++)
                {
                    // X is centre + half-width × value, so a value of -1 reaches the left edge and
                    // +1 the right edge.
                    _points[n].X = this.ActualWidth / 2.0 + this.ActualWidth / 2.0 * _graphDataX[n + 1];
                    _points[n].Y = this.ActualHeight - _graphDataY[n + 1] * this.ActualHeight;
                }
                sgc.PolyLineTo(_points, true, true);
            }
            // The pen and geometry are frozen, because they are not changed after they are built.
            storkeGeometry1.Freeze();
            dc.DrawGeometry(null, pen1, storkeGeometry1);
        }
    }
}
