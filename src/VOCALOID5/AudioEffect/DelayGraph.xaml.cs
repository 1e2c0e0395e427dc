/*
 * Draws a delay diagram on a Border as two columns, left and right, each a quarter of the
 * control's width and placed symmetrically according to GphSpatial. Each column gets a filled
 * background rectangle, a dotted centre line and a stack of orange bars from drawOrangeRect. The
 * first bar is the dry part, the second the wet part, and the rest are echoes that shrink with
 * feedback and are spaced by delay time. Any change to a Gph property calls InvalidateVisual, so
 * OnRender redraws everything. OnRender and drawOrangeRect share the scratch fields _rect and
 * _points.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Ralleria.VOCALOID.VOCALOID5.Controls;

namespace Ralleria.VOCALOID.VOCALOID5.AudioEffect
{
    public class DelayGraph : System.Windows.Controls.Border
    {
        /// <summary>
        /// Scratch buffers reused on every draw. drawOrangeRect overwrites _rect, so OnRender
        /// resets its size at the start of each column pass.
        /// </summary>
        private Point[] _points = new Point[3];
        private Rect _rect;

        /// <summary>
        /// Semi-transparent fill (alpha 128) used for all the orange bars.
        /// </summary>
        private SolidColorBrush _sbrush = new SolidColorBrush(Color.FromArgb(128, 255, 161, 36));

        public SolidColorBrush LineBrush
        {
            get { return (SolidColorBrush)GetValue(LineBrushProperty); }
            set { SetValue(LineBrushProperty, value); }
        }
        /// <summary>
        /// Default colours for the centre line and the column background; either can be replaced
        /// per instance.
        /// </summary>
        public static readonly DependencyProperty LineBrushProperty = DependencyProperty.Register(nameof(LineBrush), typeof(SolidColorBrush), typeof(DelayGraph), new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#6c6e6f"))));

        public SolidColorBrush SpecialBackgroundBrush
        {
            get { return (SolidColorBrush)GetValue(SpecialBackgroundBrushProperty); }
            set { SetValue(SpecialBackgroundBrushProperty, value); }
        }
        public static readonly DependencyProperty SpecialBackgroundBrushProperty = DependencyProperty.Register(nameof(SpecialBackgroundBrush), typeof(SolidColorBrush), typeof(DelayGraph), new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2c2f30"))));

        public double GphSpatial
        {
            get { return (double)GetValue(GphSpatialProperty); }
            set { SetValue(GphSpatialProperty, value); }
        }
        /// <summary>
        /// Every Gph property redraws the whole graph when it changes. None is clamped; OnRender
        /// divides Spatial and DryWet by 100, treating them as percentages.
        /// </summary>
        public static readonly DependencyProperty GphSpatialProperty = DependencyProperty.Register(nameof(GphSpatial), typeof(double), typeof(DelayGraph),
            new PropertyMetadata(0.0)
            {
                PropertyChangedCallback = (d, e) => (d as DelayGraph).InvalidateVisual()
            });

        public double GphDryWet
        {
            get { return (double)GetValue(GphDryWetProperty); }
            set { SetValue(GphDryWetProperty, value); }
        }
        public static readonly DependencyProperty GphDryWetProperty = DependencyProperty.Register(nameof(GphDryWet), typeof(double), typeof(DelayGraph),
            new PropertyMetadata(0.0)
            {
                PropertyChangedCallback = (d, e) => (d as DelayGraph).InvalidateVisual()
            });

        public double GphDelayTimeTimeL
        {
            get { return (double)GetValue(GphDelayTimeTimeLProperty); }
            set { SetValue(GphDelayTimeTimeLProperty, value); }
        }
        public static readonly DependencyProperty GphDelayTimeTimeLProperty = DependencyProperty.Register(nameof(GphDelayTimeTimeL), typeof(double), typeof(DelayGraph),
            new PropertyMetadata(0.0)
            {
                PropertyChangedCallback = (d, e) => (d as DelayGraph).InvalidateVisual()
            });

        public double GphDelayTimeTimeR
        {
            get { return (double)GetValue(GphDelayTimeTimeRProperty); }
            set { SetValue(GphDelayTimeTimeRProperty, value); }
        }
        public static readonly DependencyProperty GphDelayTimeTimeRProperty = DependencyProperty.Register(nameof(GphDelayTimeTimeR), typeof(double), typeof(DelayGraph),
            new PropertyMetadata(0.0)
            {
                PropertyChangedCallback = (d, e) => (d as DelayGraph).InvalidateVisual()
            });

        public double GphDelayTimeTempoL
        {
            get { return (double)GetValue(GphDelayTimeTempoLProperty); }
            set { SetValue(GphDelayTimeTempoLProperty, value); }
        }
        public static readonly DependencyProperty GphDelayTimeTempoLProperty = DependencyProperty.Register(nameof(GphDelayTimeTempoL), typeof(double), typeof(DelayGraph),
            new PropertyMetadata(0.0)
            {
                PropertyChangedCallback = (d, e) => (d as DelayGraph).InvalidateVisual()
            });

        public double GphDelayTimeTempoR
        {
            get { return (double)GetValue(GphDelayTimeTempoRProperty); }
            set { SetValue(GphDelayTimeTempoRProperty, value); }
        }
        public static readonly DependencyProperty GphDelayTimeTempoRProperty = DependencyProperty.Register(nameof(GphDelayTimeTempoR), typeof(double), typeof(DelayGraph),
            new PropertyMetadata(0.0)
            {
                PropertyChangedCallback = (d, e) => (d as DelayGraph).InvalidateVisual()
            });

        public double GphFeedbackL
        {
            get { return (double)GetValue(GphFeedbackLProperty); }
            set { SetValue(GphFeedbackLProperty, value); }
        }
        public static readonly DependencyProperty GphFeedbackLProperty = DependencyProperty.Register(nameof(GphFeedbackL), typeof(double), typeof(DelayGraph),
            new PropertyMetadata(0.0)
            {
                PropertyChangedCallback = (d, e) => (d as DelayGraph).InvalidateVisual()
            });

        public double GphFeedbackR
        {
            get { return (double)GetValue(GphFeedbackRProperty); }
            set { SetValue(GphFeedbackRProperty, value); }
        }
        public static readonly DependencyProperty GphFeedbackRProperty = DependencyProperty.Register(nameof(GphFeedbackR), typeof(double), typeof(DelayGraph),
            new PropertyMetadata(0.0)
            {
                PropertyChangedCallback = (d, e) => (d as DelayGraph).InvalidateVisual()
            });

        public bool GphIsTime
        {
            get { return (bool)GetValue(GphIsTimeProperty); }
            set { SetValue(GphIsTimeProperty, value); }
        }
        public static readonly DependencyProperty GphIsTimeProperty = DependencyProperty.Register(nameof(GphIsTime), typeof(bool), typeof(DelayGraph),
            new PropertyMetadata(false)
            {
                PropertyChangedCallback = (d, e) => (d as DelayGraph).InvalidateVisual()
            });

        public bool GphIsCrossMode
        {
            get { return (bool)GetValue(GphIsCrossModeProperty); }
            set { SetValue(GphIsCrossModeProperty, value); }
        }
        public static readonly DependencyProperty GphIsCrossModeProperty = DependencyProperty.Register(nameof(GphIsCrossMode), typeof(bool), typeof(DelayGraph),
            new PropertyMetadata(false)
            {
                PropertyChangedCallback = (d, e) => (d as DelayGraph).InvalidateVisual()
            });

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            // Dotted pen for the column centre lines, built and frozen once per render.
            var pen = new Pen
            {
                Thickness = 1.0,
                StartLineCap = PenLineCap.Flat,
                EndLineCap = PenLineCap.Round,
                DashStyle = DashStyles.Dot,
                Brush = (Brush)this.LineBrush,
            };

            pen.Freeze();

            // With width 400 and GphSpatial 0, Spatial is 100. The left column then starts at x =
            // 100 and the right at 400 − 100 − 100 = 200, so the two meet in the middle. With
            // GphSpatial 100 both offsets are 0, and the columns sit at the outer edges, at 0 and
            // 300.
            var Spatial = 100 - GphSpatial;
            for (int LR = 0; LR < 2; LR++)
            {
                // Size is reset on every pass because drawOrangeRect leaves _rect set to the last
                // bar it drew.
                _rect.Width = this.ActualWidth / 4.0;
                _rect.Height = this.ActualHeight;

                var Xoffset = (this.ActualWidth / 4.0) * Spatial / 100;
                if (LR == 1)
                {
                    // Mirrors the left offset so the right column sits the same distance from the
                    // right edge.
                    Xoffset = this.ActualWidth - Xoffset - _rect.Width;
                }
                // Centre of the column, since width / 8 is half of a quarter width; the dotted
                // line is drawn here.
                var XphasePos = Xoffset + (this.ActualWidth / 8.0);
                //Grid背景矩形
                _rect.X = Xoffset;
                _rect.Y = 0.0;
                var geometry = new StreamGeometry();
                using (var ctx = geometry.Open())
                {
                    // Closed, filled figure through the four corners with no stroke.
                    ctx.BeginFigure(_rect.TopLeft, isFilled: true, isClosed: true);
                    _points[0] = _rect.TopRight;
                    _points[1] = _rect.BottomRight;
                    _points[2] = _rect.BottomLeft;
                    ctx.PolyLineTo(_points, isStroked: false, isSmoothJoin: true);
                }
                geometry.Freeze();
                //矩形描画
                dc.DrawGeometry(this.SpecialBackgroundBrush, null, geometry);

                //相位描画
                {
                    var phasegeometry = new StreamGeometry();
                    using (var ctx = phasegeometry.Open())
                    {
                        ctx.BeginFigure(new Point(XphasePos, 0), isFilled: false, isClosed: false);
                        ctx.LineTo(new Point(XphasePos, this.ActualHeight), isStroked: true, isSmoothJoin: false);
                    }
                    phasegeometry.Freeze();
                    dc.DrawGeometry(null, pen, phasegeometry);


                    //橙色矩形描画
                    {
                        double Fb_L = GphFeedbackL;
                        double dtimes_L = 0;
                        // In time mode the value is scaled by 480 × 120 / 60000 = 0.96, so 500
                        // becomes 480; in the other mode the tempo value is used as is.
                        if (GphIsTime)
                        {
                            dtimes_L = (GphDelayTimeTimeL * 480.0 * 120.0 / 60000.0);
                        }
                        else
                        {
                            dtimes_L = GphDelayTimeTempoL;
                        }

                        // Without cross mode the right column uses its own feedback and delay
                        // time. In cross mode both columns use the left values, and drawOrangeRect
                        // alternates the bars between them.
                        if (LR == 1 && !GphIsCrossMode)//R-FB
                        {
                            Fb_L = GphFeedbackR;
                            if (GphIsTime)
                            {
                                dtimes_L = (GphDelayTimeTimeR * 480.0 * 120.0 / 60000.0);
                            }
                            else
                            {
                                dtimes_L = GphDelayTimeTempoR;
                            }
                        }
                        drawOrangeRect(dc, Xoffset, GphDryWet, Fb_L, GphIsCrossMode, dtimes_L, LR);

                    }
                }
            }
        }

        /// <summary>
        /// Draws up to 15 stacked bars centred in one column. Bar 0 is the dry part, bar 1 the wet
        /// part, and each later bar is the previous width times |fb / 64|. With width 400, dw 50
        /// and fb 32 the widths are 50, 50, 25, 12.5 and so on. The width is computed before any
        /// skip, so hidden bars still feed the chain.
        /// </summary>
        private void drawOrangeRect(System.Windows.Media.DrawingContext dc, double Xoffset, double dw, double fb, bool cross, double dt, double LR)
        {
            double length = 0;
            for (int i = 0; i < 15; i++)
            {
                if (i == 0)
                {
                    length = ((this.ActualWidth / 4.0) * (1 - dw / 100.0));
                }
                else if (i == 1)
                {
                    length = (this.ActualWidth / 4.0) * (dw / 100.0);//橙矩形宽度
                }
                else
                {
                    length = System.Math.Abs(length * fb / 64.0);//橙矩形宽度
                }
                // In cross mode the right column leaves out the wet bar.
                if (i == 1 && cross && LR == 1) continue;

                // In cross mode the echoes alternate: from i = 2 on, the left column keeps odd i
                // and the right column keeps even i, which gives a ping-pong pattern.
                if ((i > 1 && cross) && //交叉
                    ((i % 2 == 1 && LR == 1) || (i % 2 == 0 && LR == 0))) continue;//左右交叉跨过的橙矩形不显示

                _rect.Width = length;
                _rect.Height = 6;//橙矩形高度

                _rect.X = Xoffset + ((this.ActualWidth / 4.0) - _rect.Width) / 2.0;//橙矩形X
                // Each step moves a bar down by dt / 40 plus the 6-pixel bar height; with dt 480
                // each step is 12 + 6 = 18 pixels.
                _rect.Y = (0.0) + (i) * (dt / 40.0) + (i) * (_rect.Height);//橙矩形Y



                // Stops at the first bar that starts below the control. For a non-negative dt,
                // every later bar starts even lower.
                if (_rect.Y > this.ActualHeight) break;

                var geometry = new StreamGeometry();
                using (var ctx = geometry.Open())
                {
                    ctx.BeginFigure(_rect.TopLeft, isFilled: true, isClosed: true);
                    _points[0] = _rect.TopRight;
                    _points[1] = _rect.BottomRight;
                    _points[2] = _rect.BottomLeft;
                    ctx.PolyLineTo(_points, isStroked: false, isSmoothJoin: true);
                }
                geometry.Freeze();

                dc.DrawGeometry(_sbrush, null, geometry);
            }
        }
    }
}
