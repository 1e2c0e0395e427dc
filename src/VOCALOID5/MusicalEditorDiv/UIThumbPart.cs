/*
 * Draws a part shown during dragging as a rounded rectangle filled with Background over its
 * bounds, the same drawing as UIPart. It also holds the part, its current time and length, and the
 * Original values the property comments describe as taken at drag start. This class only stores
 * those values.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// <para>ミニチュア表示されているパートを押すと、それをドラッグできるように</para>
    /// <para>まったく同じ姿のパートが現れる、これがそれや。</para>
    /// </summary>
    public class UIThumbPart : Control
    {
        #region フィールド

        // パートのサイズ
        private Rect   _rect;

        #endregion

        #region プロパティなど

        // WIVSMMidiPartのインスタンス
        public VSM.WIVSMMidiPart Part { get; set; }

        // ここは上流の時刻です
        public int Time { get; set; }

        // ドラッグ開始した時のオリジナル時刻です
        public int OriginalTime { get; set; }

        // ここは上流の時刻です
        public int Length { get; set; }

        // ドラッグ開始した時のオリジナル長さです
        public int OriginalLength { get; set; }

        #endregion

        /// <summary>
        /// 描画するのよ。
        /// </summary>
        /// <param name="dc"></param>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            // Local coordinates with a corner radius of 1 in both directions, as in UIPart.
            _rect.X      = 0;
            _rect.Y      = 0;
            _rect.Width  = ActualWidth;
            _rect.Height = ActualHeight;

            dc.DrawRoundedRectangle(Background, null, _rect, 1.0f, 1.0f);
        }
    }
}
