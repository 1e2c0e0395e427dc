/*
 * Carries out a left-edge resize of the parts shown as thumbs, in PartResizeLeft mode. On each
 * move, the pointer's distance from the pressed part's start becomes a quantized tick offset,
 * applied to every part thumb on the thumbnail canvas. Each preview is clamped to at least one
 * quantize unit and MinPartLength, to a start no earlier than tick 0, and, for audio, to the
 * length of the region's end. On release, each thumb whose start changed is resized through the
 * base class helpers inside one Transaction, stopping with an error box at the first failure.
 * Release and lost capture both clear the thumbnails and return to Idle.
 */
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    public class TrackViewPartResizeLeftBehavior : TrackViewPartResizeBehaviorBase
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
            if (this.Mode != BehaviorMode.PartResizeLeft)
            {
                return;
            }
            WIVSMPart selectedPart = _s_TargetUIPart?.Part;
            if (selectedPart == null)
            {
                return;
            }

            // The offset is measured from the part under the press and then applied to all thumbs,
            // so every thumb's left edge shifts by the same amount.
            int origin = selectedPart.AbsBegin.Tick;
            var pointerPos = args.GetPosition(_s_TargetTrackControlCanvasGrid);
            var diffTick = (VSMAbsTick)_vm.CalcViewPositionToTick(pointerPos.X, isCeil: false) - origin;
            // E.g. a part starting at 1920 and a pointer at tick 1700 give -220 before
            // CalcQuantizeTick, with isCeil false, snaps it to a quantize step.
            diffTick = _vm.CalcQuantizeTick(diffTick, isCeil: false);

            int minLen = System.Math.Max(_vm.TickPerQuantize, TrackEditorViewModel.MinPartLength);
            foreach (var child in this.AssociatedObject.xThumbnailCanvas.Children)
            {
                UIThumbPart ctrl = child as UIThumbPart;
                if (ctrl?.Part != null)
                {
                    // Each thumb starts from its own OriginalTime and keeps its end at the part's
                    // AbsEnd, so the length shrinks as the start moves right.
                    ctrl.Time = ctrl.OriginalTime + diffTick.Tick;
                    ctrl.Length = ctrl.Part.AbsEnd.Tick - ctrl.Time;
                    if (ctrl.Part is WIVSMAudioPart)
                    {
                        // Audio Part リージョンを加味する
                        var audio = ctrl.Part as WIVSMAudioPart;
                        if (audio == null)
                        {
                            continue;
                        }

                        var rg = audio.Region;
                        // If the shift would take the region start below 0, the thumb is stretched
                        // only as far as the region's TickEnd, measured back from the part's end.
                        if (rg.TickBegin + diffTick.Tick < 0)
                        {
                            ctrl.Length = rg.TickEnd;
                            ctrl.Time = ctrl.Part.AbsEnd.Tick - ctrl.Length;
                        }
                    }
                    // The minimum length is applied before the zero floor. E.g. a part ending at
                    // 300 with a minimum of 480 gets Time -180, which the next check lifts to 0,
                    // giving length 300.
                    if (ctrl.Length < minLen)
                    {
                        ctrl.Length = minLen;
                        ctrl.Time = ctrl.Part.AbsEnd.Tick - ctrl.Length;
                    }
                    if (ctrl.Time < 0)
                    {
                        ctrl.Time = 0;
                        ctrl.Length = ctrl.Part.AbsEnd.Tick - ctrl.Time;
                    }
                    ctrl.InvalidateVisual();
                }
            }

            pointerPos = args.GetPosition(this.AssociatedObject);
            _vm.HorizontalDragScroll = pointerPos.X;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (this.Mode != BehaviorMode.PartResizeLeft)
            {
                return;
            }

            // All resizes share one Transaction; t.Result holds the last helper's outcome and is
            // checked after the loop.
            using (Transaction t = new Transaction(_vm.Sequence, true))
            {
                foreach (var child in this.AssociatedObject.xThumbnailCanvas.Children)
                {
                    UIThumbPart ctrl = child as UIThumbPart;
                    // Thumbs whose start did not change are skipped.
                    if (ctrl?.Part != null && ctrl.OriginalTime != ctrl.Time)
                    {
                        if (ctrl.Time < 0)
                        {
                            ctrl.Length = ctrl.Part.AbsEnd.Tick;
                        }

                        if (ctrl.Part.Type == VSMPartType.Midi)
                        {
                            WIVSMMidiPart part = new WIVSMMidiPart(ctrl.Part);
                            // The helper receives the start shift; e.g. OriginalTime 1920 and Time
                            // 2400 pass 480, and the helper works on a new wrapper built from the
                            // thumb's part.
                            t.Result = this.ResizeLeftMIDIPart(part, ctrl.Time - ctrl.OriginalTime);
                            if (!t.Result)
                            {
                                // The first failure stops the loop, so later thumbs are left
                                // unresized.
                                break;
                            }
                        }
                        else if (ctrl.Part.Type == VSMPartType.Audio)
                        {
                            WIVSMAudioPart part = new WIVSMAudioPart(ctrl.Part);
                            t.Result = this.ResizeLeftAudioPart(part, ctrl.Time - ctrl.OriginalTime);
                            if (!t.Result)
                            {
                                break;
                            }
                        }
                    }
                }
                if (!t.Result)
                {
                    MessageBoxDeliverer.GeneralError(System.Windows.Application.Current.MainWindow,
                        Ralleria.VOCALOID.VOCALOID5.Properties.Resources.MsgBox_Resize_Part_Error);
                }
            }

            // On every release, successful or not, the thumbnails are cleared and the mode is
            // reset. Idle is set before ReleaseMouseCapture, so the lost-capture handler ignores
            // the event the release raises.
            this.AssociatedObject.xThumbnailCanvas.Children.Clear();
            this.AssociatedObject.Cursor = null;
            this.Mode = BehaviorMode.Idle;
            this.AssociatedObject.ReleaseMouseCapture();
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            if (this.Mode != BehaviorMode.PartResizeLeft)
            {
                return;
            }

            // Lost capture throws away the preview without touching any part.
            this.AssociatedObject.xThumbnailCanvas.Children.Clear();
            this.AssociatedObject.Cursor = null;
            this.Mode = BehaviorMode.Idle;
        }
    }
}
