/*
 * Two controls paint a volume meter as a row of DivideCount bars under a wedge that has zero
 * height at the left and the full drawing height at the right. The light control fills bars from
 * the left up to the fraction of the range that Value reaches. The dark control walks the bars
 * from the right and fills from the right end back to that point. Both size the drawing area the
 * same way and repaint with Background whenever Value changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv {
    /// <summary>
    /// The properties are written from outside and read only by OnRender. Maximum, Minimum and
    /// Value share RangeBase's definitions through AddOwner.
    /// </summary>
    public class VolumeSliderLightImage : Control {
        // 画像描画
        public double ImageHeight {
            private get => (double)GetValue(ImageHeightProperty);
            set => SetValue(ImageHeightProperty, value);
        }
        public static readonly DependencyProperty ImageHeightProperty =
            DependencyProperty.Register(nameof(ImageHeight), typeof(double), typeof(VolumeSliderLightImage));

        public Size ThumbSize {
            private get => (Size)GetValue(ThumbSizeProperty);
            set => SetValue(ThumbSizeProperty, value);
        }
        public static readonly DependencyProperty ThumbSizeProperty =
            DependencyProperty.Register(nameof(ThumbSize), typeof(Size), typeof(VolumeSliderLightImage));

        public int DivideCount {
            private get => (int)GetValue(DivideCountProperty);
            set => SetValue(DivideCountProperty, value);
        }
        public static readonly DependencyProperty DivideCountProperty =
            DependencyProperty.Register(nameof(DivideCount), typeof(int), typeof(VolumeSliderLightImage));

        public double Maximum {
            private get => (double)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }
        public static readonly DependencyProperty MaximumProperty =
            RangeBase.MaximumProperty.AddOwner(typeof(VolumeSliderLightImage));

        public double Minimum {
            private get => (double)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }
        public static readonly DependencyProperty MinimumProperty =
            RangeBase.MinimumProperty.AddOwner(typeof(VolumeSliderLightImage));

        public double Value {
            private get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }
        public static readonly DependencyProperty ValueProperty =
            RangeBase.ValueProperty.AddOwner(typeof(VolumeSliderLightImage),
                new PropertyMetadata(0.0, (d, e) => (d as VolumeSliderLightImage).InvalidateVisual()));

        protected override void OnRender(DrawingContext dc) {
            // The rectangle is at most ImageHeight tall, centred vertically, and inset by half of
            // marginX on each side. stepHeight is half the height per unit of width, so a bar edge
            // at x spans centerY ± stepHeight * x: nothing at the left and the full height at x =
            // W. The filled width is W times the fraction of the range Value has reached; for W =
            // 200, Minimum 0, Maximum 1 and Value 0.45 it is 90.
            base.OnRender(dc);

            // 全体の高さ
            var height = Math.Min(this.ActualHeight, ImageHeight);

            // サムサイズの半分の値
            var marginX = Math.Min(ActualWidth / 10.0, ThumbSize.Width);

            // 描画領域
            var rect = new Rect {
                X = marginX / 2.0,
                Y = (this.ActualHeight - height) / 2.0,
                Width = this.ActualWidth - marginX,
                Height = height
            };

            // １段階の高さ
            var stepHeight = rect.Height / 2.0 / rect.Width;

            // 波形が覆う領域の幅
            var valueWidth = rect.Width * ((this.Value - this.Minimum) / (this.Maximum - this.Minimum));

            // スペースの幅
            var spaceWidth = rect.Width / (20.0 * DivideCount);

            // バーの幅
            var barWidth = (rect.Width - spaceWidth * (DivideCount - 1)) / DivideCount;

            // 中央Ｙ座標
            var centerY = rect.TopLeft.Y + rect.Height / 2.0;

            // 座標系の作成
            var point = new Point();
            var points = new Point[3];

            // Each bar is clipped on the right to the filled width, and the loop stops after the
            // bar whose end reaches it. With the example above and DivideCount 10 (bars 19.1 wide,
            // 20.1 apart), bars 0 to 3 are drawn whole and bar 4 from 80.4 to 90, and then the
            // loop ends. A Value at Minimum gives zero width, so only a zero-width figure is
            // drawn.
            for (int i = 0; i < DivideCount; ++i) {
                var l = (barWidth + spaceWidth) * i;
                var r = Math.Min(valueWidth, l + barWidth);
                var streamGeometry = new StreamGeometry();

                using (var geometryContext = streamGeometry.Open()) {
                    point.X = rect.TopLeft.X + l;
                    points[0].X = rect.TopLeft.X + r;
                    points[1].X = points[0].X;
                    points[2].X = point.X;
                    point.Y = centerY + stepHeight * l;
                    points[0].Y = centerY + stepHeight * r;
                    points[1].Y = centerY - stepHeight * r;
                    points[2].Y = centerY - stepHeight * l;

                    geometryContext.BeginFigure(point, isFilled: true, isClosed: true);
                    geometryContext.PolyLineTo(points, isStroked: false, isSmoothJoin: true);
                }

                streamGeometry.Freeze();

                // Background is the fill and no outline is drawn.
                dc.DrawGeometry(this.Background, pen: null, geometry: streamGeometry);

                if (r >= valueWidth) break;
            }
        }
    }

    /// <summary>
    /// This control has the same properties and layout as the light control, but valueWidth here is
    /// the unfilled width. W - valueWidth is therefore the point where the light bars end.
    /// </summary>
    public class VolumeSliderDarkImage : Control {
        // 画像描画
        public double ImageHeight {
            private get => (double)GetValue(ImageHeightProperty);
            set => SetValue(ImageHeightProperty, value);
        }
        public static readonly DependencyProperty ImageHeightProperty =
            DependencyProperty.Register(nameof(ImageHeight), typeof(double), typeof(VolumeSliderDarkImage));

        public Size ThumbSize {
            private get => (Size)GetValue(ThumbSizeProperty);
            set => SetValue(ThumbSizeProperty, value);
        }
        public static readonly DependencyProperty ThumbSizeProperty =
            DependencyProperty.Register(nameof(ThumbSize), typeof(Size), typeof(VolumeSliderDarkImage));

        public int DivideCount {
            private get => (int)GetValue(DivideCountProperty);
            set => SetValue(DivideCountProperty, value);
        }
        public static readonly DependencyProperty DivideCountProperty =
            DependencyProperty.Register(nameof(DivideCount), typeof(int), typeof(VolumeSliderDarkImage));

        public double Maximum {
            private get => (double)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }
        public static readonly DependencyProperty MaximumProperty =
            RangeBase.MaximumProperty.AddOwner(typeof(VolumeSliderDarkImage));

        public double Minimum {
            private get => (double)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }
        public static readonly DependencyProperty MinimumProperty =
            RangeBase.MinimumProperty.AddOwner(typeof(VolumeSliderDarkImage));

        public double Value {
            private get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }
        public static readonly DependencyProperty ValueProperty =
            RangeBase.ValueProperty.AddOwner(typeof(VolumeSliderDarkImage),
                new PropertyMetadata(0.0, (d, e) => (d as VolumeSliderDarkImage).InvalidateVisual()));

        protected override void OnRender(DrawingContext dc) {
            base.OnRender(dc);

            // 全体の高さ
            var height = Math.Min(this.ActualHeight, ImageHeight);

            // サムサイズの半分の値
            var marginX = Math.Min(ActualWidth / 10.0, ThumbSize.Width);

            // 描画領域
            var rect = new Rect {
                X = marginX / 2.0,
                Y = (this.ActualHeight - height) / 2.0,
                Width = this.ActualWidth - marginX,
                Height = height
            };

            // １段階の高さ
            var stepHeight = rect.Height / 2.0 / rect.Width;

            // 波形が覆う領域を除いた幅
            var valueWidth = rect.Width - rect.Width * ((this.Value - this.Minimum) / (this.Maximum - this.Minimum));

            // スペースの幅
            var spaceWidth = rect.Width / (20.0 * DivideCount);

            // バーの幅
            var barWidth = (rect.Width - spaceWidth * (DivideCount - 1)) / DivideCount;

            // 中央Ｙ座標
            var centerY = rect.TopLeft.Y + rect.Height / 2.0;

            // 座標系の作成
            var point = new Point();
            var points = new Point[3];

            // Bars are walked from the right. Each starts at its own start or at the fill edge W -
            // valueWidth, whichever is greater, and ends barWidth after that start, except the
            // last bar, which ends exactly at W. The loop stops after the bar whose start was
            // pulled to or below the fill edge. At Maximum the fill edge is W, so only a
            // zero-width figure at the right end is drawn; at Minimum it is 0, and every bar down
            // to bar 0 is drawn.
            for (int i = DivideCount - 1; i >= 0; --i) {
                var l = Math.Max(rect.Width - valueWidth, (barWidth + spaceWidth) * i);
                var r = i < DivideCount - 1 ? l + barWidth : rect.Width;
                var streamGeometry = new StreamGeometry();

                using (var geometryContext = streamGeometry.Open()) {
                    point.X = rect.TopLeft.X + l;
                    points[0].X = rect.TopLeft.X + r;
                    points[1].X = points[0].X;
                    points[2].X = point.X;
                    point.Y = centerY + stepHeight * l;
                    points[0].Y = centerY + stepHeight * r;
                    points[1].Y = centerY - stepHeight * r;
                    points[2].Y = centerY - stepHeight * l;

                    geometryContext.BeginFigure(point, isFilled: true, isClosed: true);
                    geometryContext.PolyLineTo(points, isStroked: false, isSmoothJoin: true);
                }

                streamGeometry.Freeze();

                dc.DrawGeometry(this.Background, pen: null, geometry: streamGeometry);

                if (l <= rect.Width - valueWidth) break;
            }
        }
    }
}
