/*
 * Two controls paint a panpot meter as a row of DivideCount bars whose outline forms a bow tie:
 * full height at both ends, narrowing to nothing at the horizontal centre. The light control fills
 * only the parts of bars between the centre and the current Value. The dark control fills the
 * parts outside that span on each side. Both compute the same drawing rectangle, bar widths and
 * value span in OnRender and paint each bar with Background. Setting Value invalidates the visual,
 * so the bars follow it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv {
    /// <summary>
    /// The dependency properties are written from outside but read only by OnRender. Maximum,
    /// Minimum and Value reuse RangeBase's definitions through AddOwner, so they carry a slider's
    /// range names and types.
    /// </summary>
    public class PanpotSliderLightImage : Control {
        // 画像描画
        public double ImageHeight {
            private get => (double)GetValue(ImageHeightProperty);
            set => SetValue(ImageHeightProperty, value);
        }
        public static readonly DependencyProperty ImageHeightProperty =
            DependencyProperty.Register(nameof(ImageHeight), typeof(double), typeof(PanpotSliderLightImage));

        public Size ThumbSize {
            private get => (Size)GetValue(ThumbSizeProperty);
            set => SetValue(ThumbSizeProperty, value);
        }
        public static readonly DependencyProperty ThumbSizeProperty =
            DependencyProperty.Register(nameof(ThumbSize), typeof(Size), typeof(PanpotSliderLightImage));

        public int DivideCount {
            private get => (int)GetValue(DivideCountProperty);
            set => SetValue(DivideCountProperty, value);
        }
        public static readonly DependencyProperty DivideCountProperty =
            DependencyProperty.Register(nameof(DivideCount), typeof(int), typeof(PanpotSliderLightImage));

        public double Maximum {
            private get => (double)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }
        public static readonly DependencyProperty MaximumProperty =
            RangeBase.MaximumProperty.AddOwner(typeof(PanpotSliderLightImage));

        public double Minimum {
            private get => (double)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }
        public static readonly DependencyProperty MinimumProperty =
            RangeBase.MinimumProperty.AddOwner(typeof(PanpotSliderLightImage));

        public double Value {
            private get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }
        /// <summary>
        /// The default is 0.0 for this owner, and each change calls InvalidateVisual so OnRender
        /// runs again with the new Value.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            RangeBase.ValueProperty.AddOwner(typeof(PanpotSliderLightImage),
                new PropertyMetadata(0.0, (d, e) => (d as PanpotSliderLightImage).InvalidateVisual()));

        protected override void OnRender(DrawingContext dc) {
            // The drawing rectangle is at most ImageHeight tall, centred vertically, and inset by
            // half of marginX on each side. marginX is the smaller of a tenth of the width and the
            // thumb width. Each gap is 1/20 of an even share of the width, and the bars split the
            // rest. For example, a rectangle 200 wide with DivideCount 10 gets gaps of 1 and bars
            // of (200 - 9) / 10 = 19.1, so bar i starts at 20.1 * i.
            base.OnRender(dc);

            // 全体の高さ
            var height = Math.Min(this.ActualHeight, ImageHeight);

            // 左右の余白
            var marginX = Math.Min(ActualWidth / 10.0, ThumbSize.Width);

            // 描画領域
            var rect = new Rect {
                X = marginX / 2.0,
                Y = (this.ActualHeight - height) / 2.0,
                Width = this.ActualWidth - marginX,
                Height = height
            };

            // 横方向１単位あたりの高さの変化
            var stepHeight = rect.Height / rect.Width;

            // スペースの幅
            var spaceWidth = rect.Width / (20.0 * DivideCount);

            // バーの幅
            var barWidth = (rect.Width - spaceWidth * (DivideCount - 1)) / DivideCount;

            // 中央から値までの領域
            Rect valueRect;
            // The span is in rectangle-local x and runs out from the centre W/2. It goes right by
            // W/2 * Value / Maximum for a non-negative Value, otherwise left by W/2 * Value /
            // Minimum, where both are negative so the ratio is positive. With W = 200, Minimum -64
            // and Value -32 it covers x 50 to 100; with Maximum 63 and Value 63 it covers 100 to
            // 200. Only its X and right edge are used below.
            if (this.Value >= 0.0) {
                valueRect = new Rect {
                    X = rect.Width / 2.0,
                    Y = rect.Y,
                    Width = rect.Width / 2.0 * (this.Value / this.Maximum),
                    Height = rect.Height
                };
            } else {
                valueRect = new Rect {
                    X = rect.Width / 2.0 - rect.Width / 2.0 * (this.Value / this.Minimum),
                    Y = rect.Y,
                    Width = rect.Width / 2.0 * (this.Value / this.Minimum),
                    Height = rect.Height
                };
            }

            // 座標系の作成
            var point = new Point();
            var points = new Point[3];

            // Bars are visited left to right, so once a bar starts past the span's right edge no
            // later bar can overlap it and the loop stops. A bar partly inside is trimmed to the
            // span, and a bar wholly left of it is skipped. When Value is 0 the span has zero
            // width, so nothing with any width is drawn.
            for (int i = 0; i < DivideCount; ++i) {
                var l = (barWidth + spaceWidth) * i;
                var r = l + barWidth;

                if (l > valueRect.TopRight.X) break;
                if (r > valueRect.TopRight.X) r = valueRect.TopRight.X;
                if (r < valueRect.X) continue;
                if (l < valueRect.X) l = valueRect.X;

                var streamGeometry = new StreamGeometry();

                using (var geometryContext = streamGeometry.Open()) {
                    // Each bar is a quadrilateral between the lines y = rect.Y + stepHeight * x
                    // and y = bottom - stepHeight * x, which cross at x = W/2. A bar's height is
                    // therefore H * |1 - 2x / W|: full at both ends and zero at the centre. Past
                    // the centre the top and bottom corners swap, which still fills the area
                    // between the lines.
                    point.X = rect.X + l;
                    points[0].X = rect.X + r;
                    points[1].X = points[0].X;
                    points[2].X = point.X;
                    point.Y = rect.Y + stepHeight * l;
                    points[0].Y = rect.Y + stepHeight * r;
                    points[1].Y = rect.BottomLeft.Y - stepHeight * r;
                    points[2].Y = rect.BottomLeft.Y - stepHeight * l;

                    geometryContext.BeginFigure(point, isFilled: true, isClosed: true);
                    geometryContext.PolyLineTo(points, isStroked: false, isSmoothJoin: true);
                }

                // Freezing the finished geometry makes it unmodifiable, so WPF need not track
                // changes to it.
                streamGeometry.Freeze();

                // Background is the fill and no outline is drawn, so an unset Background draws
                // nothing.
                dc.DrawGeometry(this.Background, pen: null, geometry: streamGeometry);
            }
        }
    }

    /// <summary>
    /// This control has the same properties and layout as the light control; only the choice of
    /// which bar parts to fill differs.
    /// </summary>
    public class PanpotSliderDarkImage : Control {
        // 画像描画
        public double ImageHeight {
            private get => (double)GetValue(ImageHeightProperty);
            set => SetValue(ImageHeightProperty, value);
        }
        public static readonly DependencyProperty ImageHeightProperty =
            DependencyProperty.Register(nameof(ImageHeight), typeof(double), typeof(PanpotSliderDarkImage));

        public Size ThumbSize {
            private get => (Size)GetValue(ThumbSizeProperty);
            set => SetValue(ThumbSizeProperty, value);
        }
        public static readonly DependencyProperty ThumbSizeProperty =
            DependencyProperty.Register(nameof(ThumbSize), typeof(Size), typeof(PanpotSliderDarkImage));

        public int DivideCount {
            private get => (int)GetValue(DivideCountProperty);
            set => SetValue(DivideCountProperty, value);
        }
        public static readonly DependencyProperty DivideCountProperty =
            DependencyProperty.Register(nameof(DivideCount), typeof(int), typeof(PanpotSliderDarkImage));

        public double Maximum {
            private get => (double)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }
        public static readonly DependencyProperty MaximumProperty =
            RangeBase.MaximumProperty.AddOwner(typeof(PanpotSliderDarkImage));

        public double Minimum {
            private get => (double)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }
        public static readonly DependencyProperty MinimumProperty =
            RangeBase.MinimumProperty.AddOwner(typeof(PanpotSliderDarkImage));

        public double Value {
            private get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }
        public static readonly DependencyProperty ValueProperty =
            RangeBase.ValueProperty.AddOwner(typeof(PanpotSliderDarkImage),
                new PropertyMetadata(0.0, (d, e) => (d as PanpotSliderDarkImage).InvalidateVisual()));

        protected override void OnRender(DrawingContext dc) {
            base.OnRender(dc);

            // 全体の高さ
            var height = Math.Min(this.ActualHeight, ImageHeight);

            // 左右の余白
            var marginX = Math.Min(ActualWidth / 10.0, ThumbSize.Width);

            // 描画領域
            var rect = new Rect {
                X = marginX / 2.0,
                Y = (this.ActualHeight - height) / 2.0,
                Width = this.ActualWidth - marginX,
                Height = height
            };

            // 横方向１単位あたりの高さの変化
            var stepHeight = rect.Height / rect.Width;

            // スペースの幅
            var spaceWidth = rect.Width / (20.0 * DivideCount);

            // バーの幅
            var barWidth = (rect.Width - spaceWidth * (DivideCount - 1)) / DivideCount;

            // 中央から値までの領域
            Rect valueRect;
            if (this.Value >= 0.0) {
                valueRect = new Rect {
                    X = rect.Width / 2.0,
                    Y = rect.Y,
                    Width = rect.Width / 2.0 * (this.Value / this.Maximum),
                    Height = rect.Height
                };
            } else {
                valueRect = new Rect {
                    X = rect.Width / 2.0 - rect.Width / 2.0 * (this.Value / this.Minimum),
                    Y = rect.Y,
                    Width = rect.Width / 2.0 * (this.Value / this.Minimum),
                    Height = rect.Height
                };
            }

            // 座標系の作成
            var point = new Point();
            var points = new Point[3];

            for (int i = 0; i < DivideCount; ++i) {
                var l = (barWidth + spaceWidth) * i;
                var r = l + barWidth;
                // Integer division splits the bars: with DivideCount 10, bars 0 to 4 form the left
                // half and 5 to 9 the right, and with an odd count the middle bar goes to the
                // right half. Left-half bars are filled only left of the span's X, and right-half
                // bars only right of its right edge. Every bar is checked rather than stopping
                // early.
                var isRightHalf = i >= DivideCount / 2;

                if (!isRightHalf) {
                    // 左半分は値の領域より左側のみ描画
                    if (l > valueRect.X) continue;
                    if (r > valueRect.X) r = valueRect.X;
                } else {
                    // 右半分は値の領域より右側のみ描画
                    if (r < valueRect.TopRight.X) continue;
                    if (l < valueRect.TopRight.X) l = valueRect.TopRight.X;
                }

                var streamGeometry = new StreamGeometry();

                using (var geometryContext = streamGeometry.Open()) {
                    point.X = rect.X + l;
                    points[0].X = rect.X + r;
                    points[1].X = points[0].X;
                    points[2].X = point.X;
                    point.Y = rect.Y + stepHeight * l;
                    points[0].Y = rect.Y + stepHeight * r;
                    points[1].Y = rect.BottomLeft.Y - stepHeight * r;
                    points[2].Y = rect.BottomLeft.Y - stepHeight * l;

                    geometryContext.BeginFigure(point, isFilled: true, isClosed: true);
                    geometryContext.PolyLineTo(points, isStroked: false, isSmoothJoin: true);
                }

                streamGeometry.Freeze();

                dc.DrawGeometry(this.Background, pen: null, geometry: streamGeometry);
            }
        }
    }
}
