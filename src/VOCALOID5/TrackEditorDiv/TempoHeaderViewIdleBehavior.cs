/*
 * Handles the tempo header while the shared mode is Idle. It shows a vertical resize cursor over
 * the panel's bottom edge when no button is held. A left press on that edge captures the mouse,
 * stores the press point and the current tempo-track height, and switches the shared mode to
 * TrackHeightChange, handing control to the height-change behavior.
 */
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv {
    /// <summary>
    /// テンポヘッダ：アイドルモード
    /// </summary>
    public class TempoHeaderViewIdleBehavior : TempoHeaderViewBehaviorBase {

        #region イベントハンドリング
        protected override void OnAttached() {
            base.OnAttached();
            AssociatedObject.MouseLeave += OnMouseLeave;
            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
        }

        protected override void OnDetaching() {
            base.OnDetaching();
            AssociatedObject.MouseLeave -= OnMouseLeave;
            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
        }

        /// <summary>
        /// マウスが外に出た時のコールバック
        /// </summary>
        private void OnMouseLeave(object sender, MouseEventArgs args) {
            // The cursor is reset only when idle, so an active drag keeps its resize cursor after
            // the mouse leaves.
            if (_s_Mode != BehaviorMode.Idle) { return; }

            AssociatedObject.Cursor = null;
        }

        /// <summary>
        /// マウスを動かした時のコールバック
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs args) {
            if (_s_Mode != BehaviorMode.Idle) { return; }

            // Moving with the left button held, or away from the edge, clears the cursor.
            if (args.LeftButton == MouseButtonState.Released) {
                Point pt = args.GetPosition(AssociatedObject);
                if (AssociatedObject.CheckHeaderBottomEdge(pt)) {
                    AssociatedObject.Cursor = Cursors.SizeNS;
                    return;
                }
            }
            AssociatedObject.Cursor = null;
        }

        /// <summary>
        /// ボタンを押した時
        /// </summary>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs args) {
            if (_s_Mode != BehaviorMode.Idle) { return; }

            Point pt = args.GetPosition(AssociatedObject);
            if (!AssociatedObject.CheckHeaderBottomEdge(pt)) { return;  }

            // State changes only if capture succeeds; otherwise the press is ignored. Capture
            // keeps move and release events coming even outside the header.
            if (AssociatedObject.CaptureMouse()) {
                _s_PtButtonDown = pt;
                // This snapshot is the base that each drag offset is added to.
                _s_TrackHeight = _vm.Sequence.HeightTempoTrack;

                AssociatedObject.Cursor = Cursors.SizeNS;
                _s_Mode = BehaviorMode.TrackHeightChange;
            }
        }
        #endregion
    }
}
