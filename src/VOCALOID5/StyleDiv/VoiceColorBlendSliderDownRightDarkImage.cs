/*
 * Draws a right triangle of separated bands, its vertical side on the right and widening downward,
 * filled from the bottom of the drawing rect up to the level that Value marks between Minimum and
 * Maximum. Changing Value repaints the control. OnRender builds the rect and divides its height
 * into DivideCount bands with thin gaps. It then paints from the bottom band upward, clipping the
 * top of a band at the level and stopping there. Each band is a frozen four-corner StreamGeometry
 * filled with Background and no outline.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Ralleria.VOCALOID.VOCALOID5.StyleDiv
{
    public class VoiceColorBlendSliderDownRightDarkImage : Control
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
        /// With no metadata these sit at their type's default until set (0 for ImageWidth and
        /// DivideCount), and changing them does not itself repaint.
        /// </summary>
        public static readonly DependencyProperty ImageWidthProperty = DependencyProperty.Register("ImageWidth", typeof(double), typeof(VoiceColorBlendSliderDownRightDarkImage));
        public static readonly DependencyProperty ThumbSizeProperty = DependencyProperty.Register("ThumbSize", typeof(Size), typeof(VoiceColorBlendSliderDownRightDarkImage));
        public static readonly DependencyProperty DivideCountProperty = DependencyProperty.Register("DivideCount", typeof(int), typeof(VoiceColorBlendSliderDownRightDarkImage));

        public static readonly DependencyProperty MaximumProperty = RangeBase.MaximumProperty.AddOwner(typeof(VoiceColorBlendSliderDownRightDarkImage));
        public double Maximum { private get { return (double)GetValue(MaximumProperty); } set { SetValue(MaximumProperty, value); } }
        public static readonly DependencyProperty MinimumProperty = RangeBase.MinimumProperty.AddOwner(typeof(VoiceColorBlendSliderDownRightDarkImage));
        public double Minimum { private get { return (double)GetValue(MinimumProperty); } set { SetValue(MinimumProperty, value); } }
        /// <summary>
        /// Value's callback repaints the control; the default is 0.0.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = RangeBase.ValueProperty.AddOwner
            (typeof(VoiceColorBlendSliderDownRightDarkImage), new PropertyMetadata(0.0, (d, e) =>
            {
                (d as VoiceColorBlendSliderDownRightDarkImage).InvalidateVisual();       // 見た目 UI に反映する
            }));
        public double Value { private get { return (double)GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }

        #endregion

        #region 描画関連

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            var visibleWidth = Math.Min(this.ActualWidth, ImageWidth);
            // At most a tenth of ActualHeight goes to the thumb, split evenly above and below the
            // rect.
            var thumbHeight = Math.Min(ActualHeight / 10.0, ThumbSize.Height);
            // Width is visibleWidth, the smaller of ActualWidth and ImageWidth, so the triangle is
            // centred and fits inside the control.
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
            var fromBottom = rect.Height - rect.Height * (1 - (Value - Minimum) / (Maximum - Minimum));

            //１座の目盛の間隔の高さを算出するy
            var alldividemargin = rect.Height / (20 * DivideCount);

            //１回の座の高さ
            var zaHeight = (rect.Height - (alldividemargin * (DivideCount - 1))) / DivideCount;

            // This is the vertical side of every band. A band at depth d from the top reaches d
            // times Width over Height to the left.
            var startX = rect.TopLeft.X + rect.Width;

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
                // For the bottom band endX is Height, which is where that slot ends anyway, since
                // (zaHeight + margin) times (DivideCount − 1) plus zaHeight equals Height. For the
                // other bands, Math.Max keeps a band whose slot ends above the level at zero
                // height rather than turned over.
                using (StreamGeometryContext geometryContext = streamGeometry.Open())
                {
                    rtOne.X = startX;
                    rtOnes[0].X = startX;
                    rtOnes[1].X = startX - (xZoomRatio * endX * 2);
                    rtOnes[2].X = startX - (xZoomRatio * beginX * 2);
                    rtOne.Y = rect.TopLeft.Y + beginX;
                    rtOnes[0].Y = rect.TopLeft.Y + endX;
                    rtOnes[1].Y = rtOnes[0].Y;
                    rtOnes[2].Y = rtOne.Y;
                    geometryContext.BeginFigure(rtOne, true, true);
                    // The figure is filled and closed with unstroked lines, so only the area is
                    // painted.
                    geometryContext.PolyLineTo(rtOnes, false, true);
                }
                streamGeometry.Freeze();
                dc.DrawGeometry(this.Background, null, streamGeometry);
                // The band whose top was clipped to the level is the last one. Example: Height 180
                // and DivideCount 3 give bands at 0–58, 61–119 and 122–180 from the top. At 50%
                // the level is 90, so 122–180 and then 90–119 are drawn. At Minimum the level is
                // 180 and only an empty band is made.
                if (beginX <= rect.Height - fromBottom)
                {
                    break;
                }
            }

        }

        #endregion
    }
}
