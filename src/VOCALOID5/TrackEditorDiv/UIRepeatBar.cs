/*
 * Draws the repeat-playback band: when IsRepeatPlayback is true it fills its whole rendered area
 * with Background, otherwise it draws nothing beyond the base. Drawing depends only on the
 * control's actual size and Background, not on Time or Length.
 */
namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;


    /// <summary>
    /// 繰り返し再生用バー
    /// </summary>
    public class UIRepeatBar : Control
    {
        /// <summary>
        /// バー
        /// </summary>
        private Rect _rect = new Rect();

        /// <summary>
        /// 繰り返し再生するかどうか
        /// </summary>
        public bool IsRepeatPlayback { get; set; }

        /// <summary>
        /// 位置（Tick）
        /// </summary>
        public int Time { get; set; }

        /// <summary>
        /// 長さ（Tick）
        /// </summary>
        public int Length { get; set; }

        /// <summary>
        /// 描画メソッド
        /// </summary>
        /// <param name="dc">描画コンテキスト</param>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            if (IsRepeatPlayback)
            {
                // The reused rectangle is reset to the full ActualWidth by ActualHeight on every
                // render, so size changes show up on the next render.
                _rect.X = 0;
                _rect.Y = 0;
                _rect.Width = this.ActualWidth;
                _rect.Height = this.ActualHeight;
                dc.DrawRectangle(Background, null, _rect);
            }
        }
    }
}
