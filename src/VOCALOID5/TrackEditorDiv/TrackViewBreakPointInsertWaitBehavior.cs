/*
 * Finishes a press on a track volume or panpot lane, or turns it into a pencil insert drag. Any
 * mouse move in BreakPointInsertWait updates the lane's drag thumbnail and switches to
 * TrackVolumeInsert or PanpotInsert; any other lane type drops to Idle. A release without moving
 * edits the track in one Transaction: a break point at the pressed tick is removed and a new one
 * is inserted there. After that the lane drag ends, the mode returns to Idle and capture is
 * released. The lane comes from the shared _s_TargetTrackControl and the position from the shared
 * _s_PtDownTrackControlCanvasGrid.
 */
namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using Ralleria.VOCALOID;
    using Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv;
    using Ralleria.VOCALOID.VSM;

    /// <summary>
    /// Behaviour of TrackView to insert, select or remove a break point for Track Editor.
    ///
    /// * Story
    ///
    /// ユーザーが矢印ツールのマウスカーソルをレーン上に重ねた状態で左ボタンを押すと、
    /// ブレイクポイント追加・選択・削除待ちモードになります。(BreakPointInsertWait)
    /// ブレイクポイント移動待ちモードで矢印ツールのマウスカーソルをレーン外へ移動すると、
    /// ブレイクポイント追加待ちモードへ移行します。
    /// </summary>
    public class TrackViewBreakPointInsertWaitBehavior:TrackViewBehaviorBase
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
            if (Mode != BehaviorMode.BreakPointInsertWait) {
                return;
            }

            // There is no play-rectangle test here, so the first mouse move of any size leaves the
            // wait state.
            if (_s_TargetTrackControl is VolumeLaneControl) {
                VolumeLaneControl lane = _s_TargetTrackControl as VolumeLaneControl;
                if (lane == null){ return; }

                System.Windows.Point pt = args.GetPosition(lane.CanvasGrid);
                // The thumbnail is given the point in the lane's CanvasGrid coordinates, not
                // TrackView ones.
                lane.UpdateDragPencilThumbnail(pt);
                AssociatedObject.Cursor = VocCursors.Pencil;

                Mode = BehaviorMode.TrackVolumeInsert;
            }
            else if (_s_TargetTrackControl is PanpotLaneControl) {
                PanpotLaneControl lane = _s_TargetTrackControl as PanpotLaneControl;
                if (lane == null) { return; }

                System.Windows.Point pt = args.GetPosition(lane.CanvasGrid);
                lane.UpdateDragPencilThumbnail(pt);
                AssociatedObject.Cursor = VocCursors.Pencil;

                Mode = BehaviorMode.PanpotInsert;
            }
            else {
                // No volume or panpot lane is the target, so the gesture is dropped; capture is
                // not released here.
                Mode = BehaviorMode.Idle;
            }
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (Mode != BehaviorMode.BreakPointInsertWait) {
                return;
            }

            if (_s_TargetTrackControl is VolumeLaneControl) {
                VolumeLaneControl lane = _s_TargetTrackControl as VolumeLaneControl;

                WIVSMTrack sourceTrack = lane?.Track;

                // Without a track nothing can be edited. The drag is ended and capture released
                // directly here, because lane itself may be null and finish below calls it without
                // a null check.
                if (sourceTrack == null) {
                    lane?.EndBreakPointDrag();
                    Mode = BehaviorMode.Idle;
                    AssociatedObject.ReleaseMouseCapture();
                    return;
                }

                // finish sets Idle before it releases capture, so the OnLostMouseCapture guard
                // returns and EndBreakPointDrag is not called a second time.
                Action finish = () => {
                    lane.EndBreakPointDrag();
                    Mode = BehaviorMode.Idle;
                    AssociatedObject.ReleaseMouseCapture();
                };

                Action<string> finishWithMessage = (message) => {
                    MessageBoxDeliverer.GeneralError(Application.Current.MainWindow, message);
                    finish();
                };

                // This branch reads the view model from DataContext again instead of using _vm. If
                // there is none, the gesture ends with nothing changed.
                var editor = AssociatedObject.DataContext as TrackEditorViewModel;
                if (editor == null){
                    finish();
                    return;
                }

                // Removal and insertion share one Transaction whose Result carries any failure;
                // each early return still disposes it through the using block.
                using (Transaction transaction = new Transaction(editor.Sequence, true)) {
                    var mag = _s_PtDownTrackControlCanvasGrid;
                    // The press point, not the release point, is passed by ref; afterwards X is
                    // used as the tick and Y as the value.
                    lane.ConvertViewPointToBreakPointValue(ref mag);

                    // Delete existing volume.
                    // We need loop only for safety.
                    for (UInt64 i=sourceTrack.NumVolumes; 0<i; --i) {
                        // Counting down and reading index i - 1 keeps the unsigned counter from
                        // going below zero; with 3 volumes the indices tried are 2, 1, 0. Only the
                        // first volume whose position matches X as a whole tick is removed.
                        WIVSMTrackVolume volume = sourceTrack.GetVolume(i - 1);
                        if (volume != null && mag.X == (int)volume.RelPosition) {
                            // If removal fails, the delete error is shown and the gesture ends
                            // before anything is inserted.
                            transaction.Result = sourceTrack.RemoveVolume(volume);
                            if (!transaction.Result) {
                                finishWithMessage(VOCALOID5.Properties.Resources.MsgBox_Delete_TrackVolume_Error);
                                return;
                            }
                            break;
                        }
                    }

                    // Insert new volume.
                    int newValue;
                    // If Ctrl is held at release time, the default value is inserted instead of
                    // the pointed value.
                    if ((Keyboard.Modifiers & ModifierKeys.Control) != 0) {
                        newValue = WIVSMVolume.DefaultValue;
                    }
                    else {
                        // The int cast drops the fraction, then the value is clamped to the volume
                        // range: a Y above MaxValue becomes MaxValue, and one below MinValue
                        // becomes MinValue.
                        newValue = Math.Max(WIVSMVolume.MinValue, Math.Min(WIVSMVolume.MaxValue, (int)mag.Y));
                    }
                    // A null return means the insertion failed. The error is shown and the gesture
                    // finished, and then Result is set false.
                    if (sourceTrack.InsertVolume(new VSMRelTick((int)mag.X), newValue) == null) {
                        finishWithMessage(VOCALOID5.Properties.Resources.MsgBox_Add_TrackVolume_Error);
                        transaction.Result = false;
                        return;
                    }
                }
                // Finish volume insertion.
                finish();
            }
            else if (_s_TargetTrackControl is PanpotLaneControl) {
                PanpotLaneControl lane = _s_TargetTrackControl as PanpotLaneControl;
                WIVSMTrack sourceTrack = lane?.Track;

                if (sourceTrack == null) {
                    lane?.EndBreakPointDrag();
                    Mode = BehaviorMode.Idle;
                    AssociatedObject.ReleaseMouseCapture();
                    return;
                }

                Action finish = () => {
                    lane.EndBreakPointDrag();
                    Mode = BehaviorMode.Idle;
                    AssociatedObject.ReleaseMouseCapture();
                };

                Action<string> finishWithMessage = (message) => {
                    MessageBoxDeliverer.GeneralError(Application.Current.MainWindow, message);
                    finish();
                };

                // The panpot branch does the same steps, but it takes the sequence from the _vm
                // captured at attach instead of reading DataContext again.
                using (Transaction transaction = new Transaction(_vm.Sequence, true)) {
                    var mag = _s_PtDownTrackControlCanvasGrid;
                    lane.ConvertViewPointToBreakPointValue(ref mag);

                    // Delete existing panpot.
                    // We need loop only for safety.
                    for (UInt64 i=sourceTrack.NumPanpots; 0<i; --i) {
                        // This is the same reverse scan as for volumes: at most one panpot at the
                        // pressed tick is removed before the new one goes in.
                        WIVSMPanpot panpot = sourceTrack.GetPanpot(i - 1);
                        if (panpot != null && mag.X == (int)panpot.RelPosition) {
                            transaction.Result = sourceTrack.RemovePanpot(panpot);
                            if (!transaction.Result) {
                                finishWithMessage(VOCALOID5.Properties.Resources.MsgBox_Delete_Panpot_Error);
                                return;
                            }
                            break;
                        }
                    }

                    // Insert new panpot.
                    int newValue;
                    if ((Keyboard.Modifiers & ModifierKeys.Control) != 0) {
                        newValue = WIVSMPanpot.DefaultValue;
                    }
                    else {
                        // The pointed value is clamped to the panpot range, just like the volume
                        // value.
                        newValue = Math.Max(WIVSMPanpot.MinValue, Math.Min(WIVSMPanpot.MaxValue, (int)mag.Y));
                    }
                    if (sourceTrack.InsertPanpot(new VSMRelTick((int)mag.X), newValue) == null) {
                        finishWithMessage(VOCALOID5.Properties.Resources.MsgBox_Add_Panpot_Error);
                        transaction.Result = false;
                        return;
                    }
                }
                // Finish panpot insertion.
                finish();
            }
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            if (Mode != BehaviorMode.BreakPointInsertWait) {
                return;
            }

            // Capture was lost without a release, so the lane drag is ended before the mode goes
            // back to Idle; other lane types only reset the mode.
            if (_s_TargetTrackControl is VolumeLaneControl) {
                (_s_TargetTrackControl as VolumeLaneControl)?.EndBreakPointDrag();
            }
            else if (_s_TargetTrackControl is PanpotLaneControl) {
                (_s_TargetTrackControl as PanpotLaneControl)?.EndBreakPointDrag();
            }

            Mode = BehaviorMode.Idle;
        }
    }
}
