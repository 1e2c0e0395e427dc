/*
 * Completes a drag that creates a new MIDI part in MIDIPartInsert mode, the mode the insert-wait
 * behavior enters once the pointer leaves its dead zone. While the pointer moves, it resizes the
 * insert rectangle from the press point and passes the X position to horizontal drag scrolling. On
 * release it converts the press and release points to ticks and inserts a part inside a
 * Transaction; the part is at least one quantize unit and at least MinPartLength long. The new
 * part gets a voice bank, a default style and effects, is selected and made active, and the
 * musical editor scrolls to its head. Losing mouse capture removes the rectangle and returns to
 * Idle without inserting.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VDM;
using Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.VSStyle;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    public class TrackViewMIDIPartInsertBehavior : TrackViewBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.MouseMove += this.OnMouseMove;
            this.AssociatedObject.MouseLeftButtonUp += this.OnMouseLeftButtonUp;
            this.AssociatedObject.LostMouseCapture += this.OnLostMouseCapture;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.MouseMove -= this.OnMouseMove;
            this.AssociatedObject.MouseLeftButtonUp -= this.OnMouseLeftButtonUp;
            this.AssociatedObject.LostMouseCapture -= this.OnLostMouseCapture;
        }

        private void OnMouseMove(object sender, MouseEventArgs args)
        {
            if (this.Mode != BehaviorMode.MIDIPartInsert)
            {
                return;
            }

            // The rectangle uses the target track's canvas coordinates, while scrolling below uses
            // the pointer position relative to the whole view.
            var pointerPos = args.GetPosition(_s_TargetTrackControlCanvasGrid);
            this.AssociatedObject.UpdateInsertPartRectangle(pointerPos, _s_PtDownTrackControlCanvasGrid);

            pointerPos = args.GetPosition(this.AssociatedObject);
            _vm.HorizontalDragScroll = pointerPos.X;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (this.Mode != BehaviorMode.MIDIPartInsert)
            {
                return;
            }

            // finish is the common exit for success and failure. It sets Idle before
            // ReleaseMouseCapture, so the LostMouseCapture event raised by the release finds the
            // mode already changed and does nothing.
            Action finish = () =>
            {
                this.AssociatedObject.EndInsertPartRectangle();
                this.Mode = BehaviorMode.Idle;
                this.AssociatedObject.Cursor = null;
                this.AssociatedObject.ReleaseMouseCapture();
            };

            Action failed = () =>
            {
                MessageBoxDeliverer.GeneralError(System.Windows.Application.Current.MainWindow,
                    Ralleria.VOCALOID.VOCALOID5.Properties.Resources.MsgBox_Add_MIDIPart_Error);
                finish();
            };

            MIDITrackControl trackControl = _s_TargetTrackControl as MIDITrackControl;
            TrackEditorViewModel vm = this.AssociatedObject.DataContext as TrackEditorViewModel;
            if (vm == null || trackControl?.Track == null)
            {
                finish();
                return;
            }

            // The part always starts at the floored tick of the press point, even when the pointer
            // was dragged to the left of it.
            int posMin = vm.CalcViewPositionToTick(_s_PtDownTrackControlCanvasGrid.X, isCeil: false);

            var pointerPos = args.GetPosition(_s_TargetTrackControlCanvasGrid);
            int posMax = vm.CalcViewPositionToTick(pointerPos.X, isCeil: false);
            // The length runs from the press to the release, including the release's quantize
            // cell, with a floor of the larger of TickPerQuantize and MinPartLength. E.g. a press
            // at 480, a release at 1400 and 480 ticks per quantize give 1400 - 480 + 480 = 1400; a
            // leftward drag gets the floor.
            int tickLength = Math.Max(Math.Max(_vm.TickPerQuantize, TrackEditorViewModel.MinPartLength), (posMax - posMin) + vm.TickPerQuantize);

            WIVSMMidiPart addedPart = null;
            using (Transaction t = new Transaction(_vm.Sequence, true))
            {
                // The new part is given an empty string as its name.
                addedPart = trackControl.Track.InsertPart(new VSMAbsTick(posMin), new VSMRelTick(tickLength), "");
                if (addedPart != null)
                {
                    // The voice bank comes from the preceding part on the track when there is one,
                    // otherwise from the database manager's default voice bank.
                    addedPart.VoiceBankID = addedPart.Prev != null ? addedPart.Prev.VoiceBankID : App.DatabaseManager.DefaultVoiceBank.CompID;
                    VoiceBank vb = App.DatabaseManager.GetVoiceBankByCompID(addedPart.VoiceBankID);
                    // The style name and the default style effects both come from the chosen voice
                    // bank, so VoiceBankID must be set before these calls.
                    VSStyle.Style s = addedPart.EffectManager.GetVoiceDefaultStyle(vb);
                    addedPart.StyleName = s.Name;
                    addedPart.EffectManager.InsertVoiceDefaultStyleEffects(vb);
                    addedPart.IsSelected = true;
                    _vm.DoUpdateViewModel(UpdateViewModelKind.Selection, UpdateEventType.Part);
                }
                else
                {
                    // failed shows the error and then runs finish; returning inside the using
                    // block still disposes the transaction.
                    failed();
                    return;
                }
            }
            // The part is made active only after the transaction block has closed.
            _vm.ChangeActivePartAndTrack(new System.Collections.Generic.List<WIVSMPart>() { addedPart });

            // Scroll PianoRoll Visible Rect to the head of the added part
            Ralleria.VOCALOID.VOCALOID5.MainWindow mainWindow = System.Windows.Application.Current?.MainWindow as Ralleria.VOCALOID.VOCALOID5.MainWindow;
            MusicalEditorViewModel editor = mainWindow?.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;
            // If the main window, the musical editor or its view model cannot be found, no
            // scrolling happens.
            editor?.ScrollToPartHead(addedPart);

            finish();
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            if (this.Mode != BehaviorMode.MIDIPartInsert)
            {
                return;
            }

            // コントロールを削除する前に Part の選択を解除する
            _vm.ChangeActivePartAndTrack(null);
            // Nothing is inserted here; the rectangle is removed and the mode reset, and capture
            // is not released because it is already lost.
            this.AssociatedObject.EndInsertPartRectangle();
            this.Mode = BehaviorMode.Idle;
        }
    }
}
