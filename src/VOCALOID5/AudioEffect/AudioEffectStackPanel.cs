/*
 * A focusable StackPanel that holds the effect controls. It takes keyboard focus on any mouse
 * press and can report which effect control lies at a given point. It also exposes the
 * HorizontalDragScroll property shared with FlatScrollViewer, so scroll styles can target this
 * panel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Ralleria.VOCALOID.VOCALOID5.Controls;

namespace Ralleria.VOCALOID.VOCALOID5.AudioEffect
{
    public class AudioEffectStackPanel : StackPanel
    {
        /// <summary>
        /// 水平スクロールする量
        /// </summary>
        public double HorizontalDragScroll
        {
            // The property is write-only from code, and the value is stored in the dependency
            // property taken from FlatScrollViewer.
            set
            {
                SetValue(HorizontalDragScrollProperty, value);
            }
        }

        public AudioEffectStackPanel()
        {
            // Focus() can only succeed when Focusable is true.
            this.Focusable = true;
            this.MouseDown += OnAudioEffectStackPanelMouseDown;
        }

        #region ビジュアルツリーからエフェクトのコントロールを取得

        /// <summary>
        /// マウスカーソル位置からエフェクトコントロールを取得するヘルパークラス
        /// </summary>
        public struct FindEffectControlArgs
        {
            /// <summary>
            /// This stays null when no effect control was visited.
            /// </summary>
            public EffectBase EffectControl;
            public bool IsInsideStackPanel;

            public FindEffectControlArgs(EffectBase effectControl, bool isInsideStackPanel)
            {
                this.EffectControl = effectControl;
                this.IsInsideStackPanel = isInsideStackPanel;
            }
        }

        /// <summary>
        /// マウスカーソル位置からエフェクトコントロールを取得
        /// </summary>
        public FindEffectControlArgs FindEffectControl(Point pt)
        {
            // The lambda captures this local struct, so the filter's writes to args are what get
            // returned; the result callback contributes nothing to it.
            FindEffectControlArgs args = new FindEffectControlArgs(null, false);
            VisualTreeHelper.HitTest(this, o =>
            {
                var type = o.GetType();
                // The type match is exact, so a subclass of this panel would not set the flag.
                // ContinueSkipSelf keeps descending into the panel's children.
                if (type == typeof(AudioEffectStackPanel))
                {
                    args.IsInsideStackPanel = true;
                    return HitTestFilterBehavior.ContinueSkipSelf;
                }
                // Only these exact types count. If several are visited, the last one visited
                // overwrites EffectControl.
                if (type == typeof(AutoPan)
                    || type == typeof(Chorus)
                    || type == typeof(Compressor)
                    || type == typeof(DeEsser)
                    || type == typeof(Delay)
                    || type == typeof(Distortion)
                    || type == typeof(Equalizer)
                    || type == typeof(Gain)
                    || type == typeof(Phaser)
                    || type == typeof(Reverb)
                    || type == typeof(Tremolo)
                    )
                {
                    args.EffectControl = o as EffectBase;
                    // The effect control's own children are skipped, so its inner parts are not
                    // tested.
                    return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
                }
                // Any other visual is skipped together with its subtree, so an effect control
                // wrapped inside another element is never reached.
                return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
            }, r => HitTestResultBehavior.Stop, new PointHitTestParameters(pt));

            return args;
        }
        #endregion

        #region AddOwnerしたプロパティ
        // ComponentResourceファイルに書いたスクロールのスタイルをAddOwnerするため
        public static readonly DependencyProperty HorizontalDragScrollProperty =
                FlatScrollViewer.HorizontalDragScrollProperty.AddOwner(typeof(AudioEffectStackPanel));
        #endregion

        #region イベント処理
        private void OnAudioEffectStackPanelMouseDown(object sender, MouseButtonEventArgs args)
        {
            // マウスアクションしたらフォーカスをこのコントロールへ
            if (this.Focus())
            {
                // The event is marked handled only when focus succeeded; otherwise it keeps
                // routing.
                args.Handled = true;
            }
        }
        #endregion
    }
}
