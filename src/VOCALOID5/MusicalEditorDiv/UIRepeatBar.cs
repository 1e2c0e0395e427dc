/*
 * Fills its whole bounds with Background only while IsRepeatPlayback is true. Time and Length are
 * stored but not used in drawing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// リピートバー。
    /// </summary>
    public class UIRepeatBar : Control
    {
        #region フィールド

        // パートのサイズ
        private Rect   _rect;

        #endregion

        #region プロパティなど

        public bool IsRepeatPlayback { get; set; }

        public int Time { get; set; }

        public int Length { get; set; }

        #endregion

        /// <summary>
        /// 描画します。
        /// </summary>
        /// <param name="dc"></param>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            // When false, nothing is drawn. These are plain properties, so setting one does not by
            // itself cause a redraw.
            if (IsRepeatPlayback)
            {
                _rect.X      = 0;
                _rect.Y      = 0;
                _rect.Width  = ActualWidth;
                _rect.Height = ActualHeight;

                dc.DrawRectangle(Background, null, _rect);
            }
        }
    }
}
