/*
 * Draws a right triangle of separated bands, its vertical side on the left and widening upward,
 * filled from the top of the drawing rect down to the level that Value marks between Minimum and
 * Maximum. Changing Value repaints the control. OnRender builds the rect and splits its height
 * into DivideCount bands measured up from the bottom. It then paints from the top band downward,
 * clipping the lowest one at the level. Each band is a frozen four-corner StreamGeometry filled
 * with Background and no outline.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Ralleria.VOCALOID.VOCALOID5.StyleDiv
{
    /// <summary>
    /// 上が暗い状態で、右が左より上がっているイメージ
    /// </summary>
    public class VoiceColorBlendSliderUpLeftDarkImage : Control
    {
        #region 描画関連のプロパティである。
        /// <summary>
        /// 描画範囲の横幅
        /// </summary>
        public double ImageWidth { private get { return (double)GetValue(ImageWidthProperty); } set { SetValue(ImageWidthProperty, value); } }

        /// <summary>
        /// つまみのサイズ
        /// </summary>
        public Size ThumbSize { private get { return (Size)GetValue(ThumbSizeProperty); } set { SetValue(ThumbSizeProperty, value); } }

        /// <summary>
        /// 分割の座数
        /// </summary>
        public int DivideCount { private get { return (int)GetValue(DivideCountProperty); } set { SetValue(DivideCountProperty, value); } }
        #endregion

        #region DependencyProperty

        /// <summary>
        /// These are registered with no metadata, so they hold their type's default until set (0
        /// for ImageWidth and DivideCount) and do not repaint when changed.
        /// </summary>
        public static readonly DependencyProperty ImageWidthProperty = DependencyProperty.Register("ImageWidth", typeof(double), typeof(VoiceColorBlendSliderUpLeftDarkImage));
        public static readonly DependencyProperty ThumbSizeProperty = DependencyProperty.Register("ThumbSize", typeof(Size), typeof(VoiceColorBlendSliderUpLeftDarkImage));
        public static readonly DependencyProperty DivideCountProperty = DependencyProperty.Register("DivideCount", typeof(int), typeof(VoiceColorBlendSliderUpLeftDarkImage));

        /// <summary>
        /// AddOwner takes over RangeBase's Maximum, Minimum and Value identifiers, keeping their
        /// names and types for this control.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty = RangeBase.MaximumProperty.AddOwner(typeof(VoiceColorBlendSliderUpLeftDarkImage));
        public double Maximum { private get { return (double)GetValue(MaximumProperty); } set { SetValue(MaximumProperty, value); } }
        public static readonly DependencyProperty MinimumProperty = RangeBase.MinimumProperty.AddOwner(typeof(VoiceColorBlendSliderUpLeftDarkImage));
        public double Minimum { private get { return (double)GetValue(MinimumProperty); } set { SetValue(MinimumProperty, value); } }
        /// <summary>
        /// Repaints on each change of Value; the default is 0.0.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = RangeBase.ValueProperty.AddOwner
            (typeof(VoiceColorBlendSliderUpLeftDarkImage), new PropertyMetadata(0.0, (d, e) =>
            {
                (d as VoiceColorBlendSliderUpLeftDarkImage).InvalidateVisual();       // 見た目 UI に反映する
            }));
        public double Value { private get { return (double)GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }

        #endregion

        #region 描画関連

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            var visibleWidth = Math.Min(this.ActualWidth, ImageWidth);
            // The thumb takes at most a tenth of ActualHeight, split evenly above and below the
            // rect.
            var thumbHeight = Math.Min(ActualHeight / 10.0, ThumbSize.Height);
            // Width is visibleWidth, so the triangle is centred and never wider than the control.
            var rect = new Rect
            {
                X = (this.ActualWidth - visibleWidth) / 2.0,
                Y = thumbHeight / 2.0,
                Width = visibleWidth,
                Height = this.ActualHeight - thumbHeight
            };

            // Xの増幅値＝ {最大Xの長さ／2.0／Yの長さ}
            var xZoomRatio = rect.Width / 2.0 / rect.Height;

            //目盛の値１００単位ごとのYの上部の高さを算出する
            var fromBottom = rect.Height - rect.Height * ((Value - Minimum) / (Maximum - Minimum));

            //１座の目盛の間隔の高さを算出するy
            var alldividemargin = rect.Height / (20 * DivideCount);

            //１回の座の高さ
            var zaHeight = (rect.Height - (alldividemargin * (DivideCount - 1))) / DivideCount;

            // This is the left edge of the rect, and every band keeps its vertical side here.
            var startX = rect.TopLeft.X;

            Point rtOne = new Point();
            Point[] rtOnes = new Point[3];

            //着色する図を描く
            for (var loopcnt = DivideCount - 1; loopcnt >= 0; loopcnt--)
            {
                //描く座の上部の高さ、マイナスにならないことに注意
                var beginX = Math.Max(rect.Height - fromBottom, (zaHeight + alldividemargin) * loopcnt);

                //描く座の下部の高さ
                var endX = loopcnt < DivideCount - 1 ? Math.Max(beginX, (zaHeight + alldividemargin) * loopcnt + zaHeight) : rect.Height;

                //描き始める点
                StreamGeometry streamGeometry = new StreamGeometry();
                // For the top band endX is Height, where that slot ends anyway. For the other
                // bands, Math.Max keeps a band whose slot lies wholly below the level at zero
                // height instead of turned over.
                using (StreamGeometryContext geometryContext = streamGeometry.Open())
                {
                    // beginX is clamped to the value level, and that band still ends where its
                    // unclamped slot ends. Example: H=200 and DivideCount=5 give a margin of 2 and
                    // zaHeight of 38.4. At 50% the last band drawn runs from 100 to 119.2.
                    rtOne.X = startX + xZoomRatio * beginX * 2;
                    rtOnes[0].X = startX + xZoomRatio * endX * 2;
                    rtOnes[1].X = startX;
                    rtOnes[2].X = startX;
                    // beginX and endX count up from BottomLeft.Y, and a corner at height h sits h
                    // times Width over Height to the right, so only the top reaches full width.
                    rtOne.Y = rect.BottomLeft.Y - beginX;
                    rtOnes[0].Y = rect.BottomLeft.Y - endX;
                    rtOnes[1].Y = rtOnes[0].Y;
                    rtOnes[2].Y = rtOne.Y;
                    // The figure is filled and closed while its lines are unstroked, so only the
                    // area is painted.
                    geometryContext.BeginFigure(rtOne, true, true);
                    geometryContext.PolyLineTo(rtOnes, false, true);
                }
                // Freezing makes the geometry read-only before it is drawn.
                streamGeometry.Freeze();
                dc.DrawGeometry(this.Background, null, streamGeometry);

                // The band clipped at the level ends the loop. At Maximum the level is the full
                // Height, so the top band shrinks to nothing and the loop stops. At Minimum the
                // level is 0 and every band is drawn down to the bottom. A DivideCount below 1
                // skips the loop.
                if (beginX <= rect.Height - fromBottom)
                {
                    break;
                }
            }

        }

        #endregion
    }
}
