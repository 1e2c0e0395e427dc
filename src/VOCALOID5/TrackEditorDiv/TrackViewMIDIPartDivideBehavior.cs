/*
 * Splits a MIDI part in two at the clicked position while the mode is MIDIPartDivide. The press
 * tick is computed the same way as in the audio divide behavior. It must fall strictly inside the
 * part and leave at least TrackEditorViewModel.MinPartLength ticks on each side; only then is
 * DividePart called inside a Transaction, with the offset from the part start. On success the new
 * part is selected and made active, and on failure an error box is shown. Every exit after the
 * mode check sets the mode back to Idle.
 */
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    public class TrackViewMIDIPartDivideBehavior : TrackViewBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.MouseLeftButtonDown += this.OnMouseLeftButtonDown;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.MouseLeftButtonDown -= this.OnMouseLeftButtonDown;
        }

        private void OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs args)
        {
            if (Mode != BehaviorMode.MIDIPartDivide)
            {
                return;
            }
            _vm.SelectAllParts(false);
            WIVSMMidiTrack track = (_s_TargetTrackControl as MIDITrackControl)?.Track;
            WIVSMMidiPart part = (_s_TargetUIPart as UIMIDIPart)?.Part;
            if (track == null || part == null)
            {
                this.Mode = BehaviorMode.Idle;
                return;
            }

            // The end is the start plus the duration; e.g. position 1920 and duration 960 give a
            // span from 1920 to 2880.
            int partBeginTick = part.AbsPosition.Tick,
                partEndTick = part.AbsPosition.Tick + part.Duration.Tick;
            double x = _vm.WidthPerTick + _s_PtDownTrackControlCanvasGrid.X;
            int divideTick = _vm.CalcViewPositionToTick(x, isCeil: false);
            if (partBeginTick < divideTick && divideTick < partEndTick)
            {
                // Both halves are checked against the minimum length; e.g. in a part from 1920 to
                // 2880, a divide at 1930 gives diffLeft 10, and the click is dropped if that is
                // below MinPartLength.
                int diffLeft = divideTick - partBeginTick,
                    diffRight = partEndTick - divideTick;
                if (diffLeft < TrackEditorViewModel.MinPartLength || diffRight < TrackEditorViewModel.MinPartLength)
                {
                    this.Mode = BehaviorMode.Idle;
                    return;
                }

                WIVSMMidiPart dividedPart = null;
                using (Transaction t = new Transaction(_vm.Sequence, true))
                {
                    // DividePart receives a VSMRelTick offset from the part start, not an absolute
                    // tick: a divide at 2400 in a part starting at 1920 passes 480.
                    dividedPart = track.DividePart(new VSMRelTick(divideTick - partBeginTick), part);
                    if (dividedPart != null)
                    {
                        dividedPart.IsSelected = true;
                        _vm.DoUpdateViewModel(UpdateViewModelKind.Selection, UpdateEventType.Part);
                        _vm.DoUpdateView(this, UpdateViewTypeFlag.PartSelection);
                    }
                    else
                    {
                        MessageBoxDeliverer.GeneralError(System.Windows.Application.Current.MainWindow,
                            Properties.Resources.MsgBox_Divide_MIDIPart_Error);
                    }
                }
                // Called after the transaction block closes, with the part DividePart returned.
                _vm.ChangeActivePartAndTrack(new System.Collections.Generic.List<WIVSMPart>() { dividedPart });
            }

            this.Mode = BehaviorMode.Idle;
        }
    }
}
