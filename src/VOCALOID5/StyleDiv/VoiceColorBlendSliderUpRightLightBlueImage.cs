/*
 * Fills the lower part of a banded triangle whose vertical side is on the left and which grows
 * wider toward the top, from the bottom of the drawing rect up to the level that Value sets
 * between Minimum and Maximum. Setting Value repaints the control. OnRender then derives the rect,
 * cuts its height into DivideCount bands with thin gaps, and draws them from the bottom one by
 * one, stopping at that level. Each band is filled with Background and has no outline.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Ralleria.VOCALOID.VOCALOID5.StyleDiv
{
    public class VoiceColorBlendSliderUpRightLightBlueImage : Control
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
        /// Without metadata these keep their type's default until set (ImageWidth and DivideCount
        /// start at 0), and changing them does not ask for a repaint on its own.
        /// </summary>
        public static readonly DependencyProperty ImageWidthProperty = DependencyProperty.Register("ImageWidth", typeof(double), typeof(VoiceColorBlendSliderUpRightLightBlueImage));
        public static readonly DependencyProperty ThumbSizeProperty = DependencyProperty.Register("ThumbSize", typeof(Size), typeof(VoiceColorBlendSliderUpRightLightBlueImage));
        public static readonly DependencyProperty DivideCountProperty = DependencyProperty.Register("DivideCount", typeof(int), typeof(VoiceColorBlendSliderUpRightLightBlueImage));

        public static readonly DependencyProperty MaximumProperty = RangeBase.MaximumProperty.AddOwner(typeof(VoiceColorBlendSliderUpRightLightBlueImage));
        public double Maximum { private get { return (double)GetValue(MaximumProperty); } set { SetValue(MaximumProperty, value); } }
        public static readonly DependencyProperty MinimumProperty = RangeBase.MinimumProperty.AddOwner(typeof(VoiceColorBlendSliderUpRightLightBlueImage));
        public double Minimum { private get { return (double)GetValue(MinimumProperty); } set { SetValue(MinimumProperty, value); } }
        /// <summary>
        /// This callback is what makes a new Value show up; the default is 0.0.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = RangeBase.ValueProperty.AddOwner
            (typeof(VoiceColorBlendSliderUpRightLightBlueImage), new PropertyMetadata(0.0, (d, e) =>
            {
                (d as VoiceColorBlendSliderUpRightLightBlueImage).InvalidateVisual();       // 見た目 UI に反映する
            }));
        public double Value { private get { return (double)GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }

        #endregion

        #region 描画関連

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            var visibleWidth = Math.Min(this.ActualWidth, ImageWidth);
            // The thumb height is capped at ActualHeight / 10, so the rect never loses more than a
            // tenth of the height, half at the top and half at the bottom.
            var thumbHeight = Math.Min(ActualHeight / 10.0, ThumbSize.Height);
            var rect = new Rect
            {
                X = (this.ActualWidth - visibleWidth) / 2.0,
                Y = thumbHeight / 2.0,
                Width = ImageWidth,
                Height = this.ActualHeight - thumbHeight
            };

            // Xの増幅値＝ {最大Xの長さ／2.0／Yの長さ}
            var xZoomRatio = rect.Width / 2.0 / rect.Height;

            //目盛の値１００単位ごとのYの上部の高さを算出する
            var fromBottom = rect.Height * ((Value - Minimum) / (Maximum - Minimum));

            //１座の目盛の間隔の高さを算出するy
            var alldividemargin = rect.Height / (20 * DivideCount);

            //１回の座の高さ
            var zaHeight = (rect.Height - (alldividemargin * (DivideCount - 1))) / DivideCount;

            // The left edge of the rect; each band reaches right from here by Width times its
            // height over rect.Height.
            var startX = rect.TopLeft.X;

            Point rtOne = new Point();
            Point[] rtOnes = new Point[3];

            //着色する図を描く
            for (var loopcnt = 0; loopcnt < DivideCount; loopcnt++)
            {
                //描く座の上部の高さ、マイナスにならないことに注意
                var beginX = (zaHeight + alldividemargin) * loopcnt;

                //描く座の下部の高さ
                var endX = Math.Min(fromBottom, beginX + zaHeight);

                //描き始める点
                StreamGeometry streamGeometry = new StreamGeometry();
                // Corners run from the slanted side at the band's lower edge to its upper edge,
                // then back along the vertical left side. Y values are BottomLeft.Y minus the
                // distances.
                using (StreamGeometryContext geometryContext = streamGeometry.Open())
                {
                    rtOne.X = startX + xZoomRatio * beginX * 2;
                    rtOnes[0].X = startX + xZoomRatio * endX * 2;
                    rtOnes[1].X = startX;
                    rtOnes[2].X = startX;
                    rtOne.Y = rect.BottomLeft.Y - beginX;
                    rtOnes[0].Y = rect.BottomLeft.Y - endX;
                    rtOnes[1].Y = rtOnes[0].Y;
                    rtOnes[2].Y = rtOne.Y;
                    geometryContext.BeginFigure(rtOne, true, true);
                    // The lines are not stroked and the figure is filled and closed, so
                    // DrawGeometry paints only the area.
                    geometryContext.PolyLineTo(rtOnes, false, true);
                }
                // Freezing makes each geometry read-only once it is built.
                streamGeometry.Freeze();
                dc.DrawGeometry(this.Background, null, streamGeometry);
                // The loop ends after the band whose top reached the level. Example: Height 120
                // and DivideCount 2 give a gap of 120 / 40 = 3 and bands at 0–58.5 and 61.5–120.
                // At 40% of the range the level is 48, so the first band is cut to 0–48 and
                // nothing more is drawn. A DivideCount below 1 skips the loop.
                if (endX >= fromBottom)
                {
                    break;
                }
            }

        }

        #endregion
    }
}
