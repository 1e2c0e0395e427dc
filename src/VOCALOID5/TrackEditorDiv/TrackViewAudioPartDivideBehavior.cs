/*
 * Splits an audio part in two at the clicked position while the track view is in AudioPartDivide
 * mode. On a left press it clears the part selection and reads the target track, part and press
 * point from fields inherited from TrackViewBehaviorBase. It turns the press point into a tick
 * and, if that tick lies strictly inside the part, calls DividePart inside a Transaction on the
 * sequence. The new part is then selected and made active, or an error box is shown. If the track
 * or part is missing, the handler returns before the mode is reset.
 */
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    public class TrackViewAudioPartDivideBehavior : TrackViewBehaviorBase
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
            if (this.Mode != BehaviorMode.AudioPartDivide)
            {
                return;
            }
            // Selection is cleared first, so a press in this mode leaves no part selected even
            // when nothing is divided.
            _vm.SelectAllParts(false);
            WIVSMAudioTrack track = (_s_TargetTrackControl as AudioTrackControl)?.Track;
            WIVSMAudioPart part = (_s_TargetUIPart as UIAudioPart)?.Part;
            if (track == null || part == null)
            {
                return;
            }

            // The tick is taken at the press point shifted right by one tick's width, then floored
            // by CalcViewPositionToTick because isCeil is false.
            double x = _vm.WidthPerTick + _s_PtDownTrackControlCanvasGrid.X;
            var divideTime = new VSMAbsTick(_vm.CalcViewPositionToTick(x, isCeil: false));
            // Both comparisons are strict, so a click on the part's begin or end tick, or outside
            // the part, divides nothing; e.g. a part from 480 to 960 is divided only for ticks 481
            // to 959.
            if (part.AbsBegin.Tick < divideTime.Tick && divideTime.Tick < part.AbsEnd.Tick)
            {
                WIVSMAudioPart dividedPart = null;
                using (Transaction t = new Transaction(_vm.Sequence, true))
                {
                    // DividePart gets the absolute tick here, whereas the MIDI divide behavior
                    // passes an offset from the part start.
                    dividedPart = track.DividePart(divideTime, part);
                    if (dividedPart != null)
                    {
                        dividedPart.IsSelected = true;
                        _vm.DoUpdateViewModel(UpdateViewModelKind.Selection, UpdateEventType.Part);
                        _vm.DoUpdateView(this, UpdateViewTypeFlag.PartSelection);
                    }
                    else
                    {
                        MessageBoxDeliverer.GeneralError(System.Windows.Application.Current.MainWindow,
                            Properties.Resources.MsgBox_Divide_AudioPart_Error);
                    }
                }
                // Runs after the using block has closed, with whatever part DividePart returned.
                _vm.ChangeActivePartAndTrack(new System.Collections.Generic.List<WIVSMPart>() { dividedPart });
            }

            this.Mode = BehaviorMode.Idle;
        }
    }
}
