/*
 * Waits after a press on an existing break point to tell a drag from a click. Movement beyond the
 * shared play rectangle starts the lane's break point drag and switches to TrackVolumeMove or
 * PanpotMove. A release without such movement updates the selection, using the shared Ctrl flag
 * and the point's original selection, and returns to Idle. Losing capture also returns to Idle.
 * The target lane and break point come from the shared state in TrackViewBehaviorBase.
 */
namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using Ralleria.VOCALOID;
    using Ralleria.VOCALOID.VOCALOID5;
    using Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv;
    using Ralleria.VOCALOID.VSM;

    /// <summary>
    /// Behaviour of TrackView before moving a break point.
    ///
    /// * Story
    ///
    /// マウスが遊びの領域を出ると、ブレイクポイントの移動モードに移行します。(TrackVolumeMove, PanpotMove)
    /// ドラッグせずに左ボタンを離すと、ブレイクポイントの選択状態を更新します。
    /// </summary>
    public class TrackViewBreakPointMoveWaitBehavior : TrackViewBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }

        private void OnMouseMove(object sender, MouseEventArgs args)
        {
            if (Mode != BehaviorMode.BreakPointMoveWait) {
                return;
            }

            // Small movement within the play rectangle is ignored.
            if (_s_RectAsobiTrackView.Contains(args.GetPosition(AssociatedObject))) {
                return;
            }

            // The drag cursor depends on Alt at the moment the drag starts: Duplicate while Alt is
            // held, Hand otherwise.
            if (_s_TargetTrackControl is VolumeLaneControl) {
                (_s_TargetTrackControl as VolumeLaneControl)?.BeginBreakPointDrag();

                AssociatedObject.Cursor = ((Keyboard.Modifiers & ModifierKeys.Alt) != 0) ? VocCursors.Duplicate : Cursors.Hand;
                Mode = BehaviorMode.TrackVolumeMove;
            } else if (_s_TargetTrackControl is PanpotLaneControl) {
                (_s_TargetTrackControl as PanpotLaneControl)?.BeginBreakPointDrag();

                AssociatedObject.Cursor = ((Keyboard.Modifiers & ModifierKeys.Alt) != 0) ? VocCursors.Duplicate : Cursors.Hand;
                Mode = BehaviorMode.PanpotMove;
            }
            else {
                // Only volume and panpot lanes are handled; any other target lane raises
                // ApplicationException.
                throw new System.ApplicationException("想定外の動作");
            }
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (Mode != BehaviorMode.BreakPointMoveWait) {
                return;
            }

            // 以下のいずれかで選択及び状態の解除を行う
            // - 既に選択されている場合で、Ctrlキーが押されていない。
            // - Ctrlキーを押しながら、選択状態なっているブレークポイントをクリック
            if (!_s_IsPressedCtrlKey && _s_TargetUIBreakPoint.IsSelected) {
                // 選択状態から通常状態に
                _vm.SelectAllTimeSigs(false);
                _vm.SelectAllTempos(false);
                _vm.SelectAllMasterVolumes(false);
                _vm.SelectAllParts(false);
                _vm.SelectAllTrackVolumes(false);
                _vm.SelectAllTrackPanpots(false);
                // Every selection of every kind is cleared first, so a plain click on a selected
                // point narrows the selection to that point.
                _s_TargetUIBreakPoint.BreakPoint.IsSelected = true;

                // The whole parameter selection view is refreshed, and the active part and track
                // are then taken from the sequence's selected parts.
                this._vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelection, null, null);
                this._vm.ChangeActivePartAndTrack(this._vm.Sequence.SelectedParts);
            }
            else if (_s_IsPressedCtrlKey) {
                // With Ctrl, a point that was selected before the press is deselected here; one
                // that was not selected keeps its IsSelected value.
                if (_s_OrgIsSelected) {
                    // 選択状態だったかもしれない状態から解除
                    _s_TargetUIBreakPoint.BreakPoint.IsSelected = false;
                }
                // Ctrl clicks refresh only the track volume and panpot selection views. A plain
                // click on an unselected point changes no selection in this handler.
                this._vm.DoUpdateView(this, UpdateViewTypeFlag.TrackVolumeSelection, null, null);
                this._vm.DoUpdateView(this, UpdateViewTypeFlag.PanpotSelection, null, null);
            }
            // Capture is released while the mode is still BreakPointMoveWait, so
            // OnLostMouseCapture may also set Idle; either way the gesture ends in Idle.
            AssociatedObject.ReleaseMouseCapture();
            Mode = BehaviorMode.Idle;
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            if (Mode != BehaviorMode.BreakPointMoveWait) {
                return;
            }
            Mode = BehaviorMode.Idle;
        }
    }
}
