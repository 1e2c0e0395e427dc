/*
 * Draws a compressor transfer curve, with input level from -60 dB to 0 dB across the width and
 * output level over the same range up the height. The constructor fills 61 input levels one dB
 * apart. Each render recomputes the output for every level from the threshold, ratio and knee
 * flags, then strokes the result as one open polyline. Changing the threshold, ratio or any knee
 * flag invalidates the visual, so the curve is rebuilt on the next render pass. The level and
 * point arrays are reused and fully rewritten on each render.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ralleria.VOCALOID.VOCALOID5.AudioEffect
{
    public class CompGraph : Border
    {
        public static readonly DependencyProperty LineBrushProperty =
            DependencyProperty.Register(
                "LineBrush",
                typeof(System.Windows.Media.SolidColorBrush),
                typeof(CompGraph),
                new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#6C6E6F"))));
        public System.Windows.Media.SolidColorBrush LineBrush
        {
            get
            {
                return (System.Windows.Media.SolidColorBrush)GetValue(LineBrushProperty);
            }
            set
            {
                SetValue(LineBrushProperty, value);
            }
        }

        /// <summary>
        /// Threshold in dB on the same scale as the -60..0 axis. Only values below 0 enable the
        /// compression curve.
        /// </summary>
        public static readonly DependencyProperty CompGphThresholdProperty =
            DependencyProperty.Register(
                "CompGphThreshold",
                typeof(double),
                typeof(CompGraph),
                new PropertyMetadata((double)0, (d, e) =>
                    {
                        (d as CompGraph).InvalidateVisual();
                    }));
        public double CompGphThreshold
        {
            get
            {
                return (double)GetValue(CompGphThresholdProperty);
            }
            set
            {
                SetValue(CompGphThresholdProperty, value);
            }
        }

        /// <summary>
        /// Ratio of input to output. A value of 1 or less, including the default 0, draws the
        /// identity line. Positive infinity makes 1 - 1/ratio equal 1, which gives a flat line
        /// above the knee.
        /// </summary>
        public static readonly DependencyProperty CompGphRatioProperty =
            DependencyProperty.Register(
                "CompGphRatio",
                typeof(double),
                typeof(CompGraph),
                new PropertyMetadata((double)0, (d, e) =>
                    {
                        (d as CompGraph).InvalidateVisual();
                    }));
        public double CompGphRatio
        {
            get
            {
                return (double)GetValue(CompGphRatioProperty);
            }
            set
            {
                SetValue(CompGphRatioProperty, value);
            }
        }

        /// <summary>
        /// OnRender never reads this flag. The first knee width is used whenever flags 2 and 3 are
        /// both false. A change to this flag still triggers a redraw.
        /// </summary>
        public static readonly DependencyProperty CompGphKneeBtn1IsCheckedProperty =
            DependencyProperty.Register(
                "CompGphKneeBtn1IsChecked",
                typeof(bool),
                typeof(CompGraph),
                new PropertyMetadata((bool)false, (d, e) =>
                    {
                        (d as CompGraph).InvalidateVisual();
                    }));
        public bool CompGphKneeBtn1IsChecked
        {
            get
            {
                return (bool)GetValue(CompGphKneeBtn1IsCheckedProperty);
            }
            set
            {
                SetValue(CompGphKneeBtn1IsCheckedProperty, value);
            }
        }

        /// <summary>
        /// Defaults to true, so an unconfigured graph uses the 10 dB knee.
        /// </summary>
        public static readonly DependencyProperty CompGphKneeBtn2IsCheckedProperty =
            DependencyProperty.Register(
                "CompGphKneeBtn2IsChecked",
                typeof(bool),
                typeof(CompGraph),
                new PropertyMetadata((bool)true, (d, e) =>
                    {
                        (d as CompGraph).InvalidateVisual();
                    }));
        public bool CompGphKneeBtn2IsChecked
        {
            get
            {
                return (bool)GetValue(CompGphKneeBtn2IsCheckedProperty);
            }
            set
            {
                SetValue(CompGphKneeBtn2IsCheckedProperty, value);
            }
        }

        public static readonly DependencyProperty CompGphKneeBtn3IsCheckedProperty =
            DependencyProperty.Register(
                "CompGphKneeBtn3IsChecked",
                typeof(bool),
                typeof(CompGraph),
                new PropertyMetadata((bool)false, (d, e) =>
                    {
                        (d as CompGraph).InvalidateVisual();
                    }));
        public bool CompGphKneeBtn3IsChecked
        {
            get
            {
                return (bool)GetValue(CompGphKneeBtn3IsCheckedProperty);
            }
            set
            {
                SetValue(CompGphKneeBtn3IsCheckedProperty, value);
            }
        }



        /// <summary>
        /// Axis limits in dB. The 60 dB span sets the vertical scale of ActualHeight per 60 dB.
        /// </summary>
        private const double _dbMax = 0;
        private const double _dbMin = -60;
        private double[] _graphValueX = new double[numGraphPoint];
        private double[] _graphValueY = new double[numGraphPoint];
        /// <summary>
        /// Knee half-widths in dB, indexed by _fKnee. The curved region runs from threshold minus
        /// this value to threshold plus it, so 26 spans 52 dB and 0 removes the curve.
        /// </summary>
        private double[] _kneeWin = { 26, 10, 0 };
        private int _fKnee = 0;
        private const int numGraphPoint = 61;
        /// <summary>
        /// One entry fewer than the level count, because the first level becomes the figure's start
        /// point.
        /// </summary>
        private System.Windows.Point[] _points = new System.Windows.Point[numGraphPoint - 1];
        private System.Windows.Media.SolidColorBrush _sbrush =
            new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 41, 171, 226));

        public CompGraph()
        {
            for (int i = 0; i < numGraphPoint; ++i)
            {
                // i = 0 gives -60 dB and i = 60 gives 0 dB. Y starts as a copy, so the initial
                // curve is the identity line.
                var dbFIRST = _dbMin - (-1) * i;
                _graphValueX[i] = dbFIRST;
                _graphValueY[i] = dbFIRST;
            }
        }


        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            // Kneeウィンドウ幅
            if (CompGphKneeBtn2IsChecked)
            {
                // Flag 2 takes precedence over flag 3 when both are set.
                _fKnee = 1;
            }
            else if (CompGphKneeBtn3IsChecked)
            {
                _fKnee = 2;
            }
            else
            {
                _fKnee = 0;
            }

            // コンプレッサ(Kneeあり)
            if ((CompGphThreshold < 0) && (1 < CompGphRatio))
            {
                double dbkw = _kneeWin[_fKnee];
                // dbt1 is the fraction of the level above threshold that is removed. dbt2 reduces
                // to dbt1 / (4 * dbkw). For example, ratio 4 with knee 10 gives dbt1 = 0.75 and
                // dbt2 = 0.01875.
                double dbt1 = (1 - 1 / CompGphRatio);
                double dbt2 = (dbt1 * dbkw) / (4 * dbkw * dbkw);

                for (int i = 0; i < numGraphPoint; i++)
                {
                    // There are three regions. Below threshold - dbkw the level is unchanged, up
                    // to threshold + dbkw the knee is quadratic, and above that the line is
                    // straight. With dbkw 0 the middle range is empty, so dbt2 (0/0, which is NaN)
                    // is never used.
                    if (_graphValueX[i] < (CompGphThreshold - dbkw))
                    {
                        // コンプ効果なし
                        _graphValueY[i] = _graphValueX[i];
                    }
                    else if (_graphValueX[i] < (CompGphThreshold + dbkw))
                    {
                        // コンプ効果あり(Kneeカーブ
                        double dbxk = dbkw + _graphValueX[i] - CompGphThreshold;
                        // dbxk runs from 0 to 2 * dbkw across the knee, where the drop reaches
                        // dbt1 * dbkw and meets the straight section. For example, threshold -20,
                        // ratio 4, knee 10 and input -20 give -20 - 0.01875 * 100 = -21.875.
                        _graphValueY[i] = _graphValueX[i] - dbt2 * dbxk * dbxk;
                    }
                    else
                    {
                        // コンプ効果あり
                        double dbt3 = _graphValueX[i] - CompGphThreshold;
                        // For example, threshold -20, ratio 4 and input -5 give -5 - 0.75 * 15 =
                        // -16.25 dB.
                        _graphValueY[i] = _graphValueX[i] - dbt1 * dbt3;
                    }
                }
            }
            // コンプ効果なし
            else
            {
                for (int i = 0; i < numGraphPoint; i++)
                {
                    _graphValueY[i] = _graphValueX[i];
                }
            }


            var pen = new System.Windows.Media.Pen()
            {
                Thickness = 2,
                Brush = _sbrush,
            };
            pen.Freeze();

            // Maps an output level to a pixel row, with -60 dB at ActualHeight and 0 dB at 0. For
            // example, height 120 and -30 dB give 120 - 2 * 30 = 60. Knee output below -60 dB
            // falls past the bottom edge.
            var startHeight = (this.ActualHeight / (_dbMax - _dbMin)) * (_graphValueY[0] - _dbMin);
            var pnt = new System.Windows.Point((double)(0), (double)(this.ActualHeight - startHeight));

            var square = new StreamGeometry();
            using (StreamGeometryContext stream = square.Open())
            {
                // The figure is unfilled and open, so only the curve's stroke is drawn.
                stream.BeginFigure(pnt, false, false);

                for (int i = 0; i < (numGraphPoint - 1); i++)
                {
                    // Point i holds level i + 1, spaced ActualWidth / 60 apart, so level 60 lands
                    // on the right edge.
                    _points[i].X = this.ActualWidth / (numGraphPoint - 1) * (i + 1);
                    _points[i].Y = this.ActualHeight - (this.ActualHeight / (_dbMax - _dbMin)) * (_graphValueY[i + 1] - _dbMin);
                }

                stream.PolyLineTo(_points, true, true);
            }
            square.Freeze();
            dc.DrawGeometry(null, pen, square);
        }
    }
}
