/*
 * Decides, after a press on _s_TargetBreakPoint, whether the gesture is a drag or a click while
 * Mode is BreakPointMoveWait. Moves inside _s_RectAsobiOnView are ignored; leaving it begins the
 * breakpoint drag and hands over to BreakPointMove. Releasing without leaving it settles the click
 * selection from the Ctrl state and original selection recorded earlier in _s_IsPressedCtrlKey and
 * _s_OrgIsSelected. A lost capture just returns to Idle.
 */
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    /// <summary>
    /// コントロールの動作を拡張するクラス。
    /// </summary>
    public class MasterTrackViewBreakPointMoveWaitBehavior : MasterTrackViewBehaviorBase
    {
        /// <summary>
        /// The OnAttached for MasterTrackViewBreakPointMoveWaitBehavior.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.MouseMove += OnMouseMove;
            this.AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            this.AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        /// <summary>
        /// The OnDetaching for MasterTrackViewBreakPointMoveWaitBehavior.
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.MouseMove -= OnMouseMove;
            this.AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            this.AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }

        /// <summary>
        /// OnMouseMove event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        private void OnMouseMove(object sender, MouseEventArgs args)
        {
            if (base.Mode != BehaviorMode.BreakPointMoveWait)
            {
                return;
            }

            // The rectangle is tested in view coordinates, so the point is taken relative to the
            // whole view, not the grid.
            System.Windows.Point pt = args.GetPosition(this.AssociatedObject);
            if (_s_RectAsobiOnView.Contains(pt))
            {
                // 遊びの範囲内の移動は無視する
                return;
            }

            // The cursor is chosen from Alt at the moment the drag starts, matching what
            // BreakPointMove shows while moving.
            this.AssociatedObject.BeginBreakPointDrag();
            this.AssociatedObject.Cursor = (Keyboard.Modifiers & ModifierKeys.Alt) != 0
                ? VocCursors.Duplicate
                : Cursors.Hand;
            base.Mode = BehaviorMode.BreakPointMove;
        }

        /// <summary>
        /// OnMouseLeftButtonUp event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        private void OnMouseLeftButtonUp(
            object sender,
            MouseButtonEventArgs args)
        {
            if (base.Mode != BehaviorMode.BreakPointMoveWait)
            {
                return;
            }

            // Without Ctrl, a click on an already selected breakpoint narrows the selection to it.
            // Time signatures, tempos, master volumes, parts, track volumes and track panpots are
            // all deselected first. Without Ctrl on an unselected breakpoint, neither branch runs.
            if (!_s_IsPressedCtrlKey && _s_TargetBreakPoint.IsSelected)
            {
                _vm.SelectAllTimeSigs(isSelect: false);
                _vm.SelectAllTempos(isSelect: false);
                _vm.SelectAllMasterVolumes(isSelect: false); // ClickしたものをisSelected = true;にする。
                _vm.SelectAllParts(isSelect: false);
                _vm.SelectAllTrackVolumes(isSelect: false);
                _vm.SelectAllTrackPanpots(isSelect: false);
                _s_TargetBreakPoint.BreakPoint.IsSelected = true;

                // The refresh covers every parameter kind because all of them were deselected.
                _vm.DoUpdateView(
                    this,
                    UpdateViewTypeFlag.AllParameterSelection,
                    contextArg1: null,
                    contextArg2: null);

                // 選択パートに合わせてアクティブなパートとトラックを変更
                _vm.ChangeActivePartAndTrack(_vm.Sequence.SelectedParts);
            }
            else if (_s_IsPressedCtrlKey)
            {
                // isSelectが事前にtrueの場合は、ここでフラグOFFする
                if (_s_OrgIsSelected)
                {
                    _s_TargetBreakPoint.BreakPoint.IsSelected = false;
                }

                // With Ctrl only the master volume selection is refreshed, since nothing else
                // changed here.
                _vm.DoUpdateView(
                    this,
                    UpdateViewTypeFlag.MasterVolumeSelection,
                    contextArg1: null,
                    contextArg2: null);
            }

            // マウス機能を解除し、モードをもとに戻す。
            this.AssociatedObject.ReleaseMouseCapture();
            // Capture is released while Mode is still BreakPointMoveWait, so the LostMouseCapture
            // it raises also sets Idle; the outcome is the same.
            base.Mode = BehaviorMode.Idle;
        }

        /// <summary>
        /// OnLostMouseCapture event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            if (base.Mode != BehaviorMode.BreakPointMoveWait)
            {
                return;
            }

            base.Mode = BehaviorMode.Idle;
        }
    }
}
