/*
 * Resolves a press on empty header space after the idle behavior has set _s_Mode to
 * IsDoubleClickSpace. A single click moves on to the space-drag-wait state, and a double click
 * appends a MIDI track. The add runs inside a Transaction on the sequence, and its outcome decides
 * whether the new track is selected or a message box is shown.
 */
using System;
using Ralleria.VOCALOID.VSM;
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    public class HeaderViewIsDoubleClickSpaceBehavior
        : HeaderViewBehaviorBase
    {
        /// <summary>
        /// アタッチ/デタッチ
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
        }

        /// <summary>
        /// マウスの左ボタンを押した時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            if (_s_Mode != BehaviorMode.IsDoubleClickSpace)
            {
                return;
            }

            // シングルクリックならドラッグ待ちへ
            if (args.ClickCount == 1)
            {
                // The mouse stays captured; SpaceDragWait watches the following moves to see
                // whether a rectangle selection starts.
                _s_Mode = BehaviorMode.SpaceDragWait;
                return;
            }

            // ダブルクリックしたら追加動作にする。
            if (args.ClickCount == 2)
            {
                using (Transaction transaction = new Transaction(_vm.Sequence, true))
                {
                    WIVSMMidiTrack add_track = _vm.AddTrack(VSMTrackType.Midi, false) as WIVSMMidiTrack;
                    // Result records whether AddTrack returned a MIDI track; the as cast turns any
                    // other return into null, so that case also counts as failure.
                    transaction.Result = (add_track != null);

                    if (transaction.Result)
                    {
                        add_track.IsSelected = true;
                        add_track.IsEnabledMidiRecording = false;
                        // The new track becomes the anchor for later Shift range selection, using
                        // its index in the sequence.
                        _vm.LastSelectedTrackIndex = (ulong)_vm.Sequence.IndexOf(add_track);
                    }
                    else
                    {
                        // Reaching the track-count limit is reported as a warning, and any other
                        // failure as an error.
                        if (_vm.Sequence.LastError == VSMResult.MaxNumTrack)
                        {
                            MessageBoxDeliverer.GeneralWarning(Application.Current.MainWindow, Properties.Resources.MsgBox_Track_Count_Limit_Warning);
                        }
                        else
                        {
                            MessageBoxDeliverer.GeneralError(Application.Current.MainWindow, Properties.Resources.MsgBox_Add_MIDITrack_Error);
                        }
                    }
                }

                // This runs whether or not the add succeeded: the view is refreshed, the capture
                // taken by the idle press is released, and the gesture ends in Idle.
                _vm.DoUpdateView(this, UpdateViewTypeFlag.TrackSelection);
                AssociatedObject.ReleaseMouseCapture();
                _s_Mode = BehaviorMode.Idle;
            }
        }
    }
}
