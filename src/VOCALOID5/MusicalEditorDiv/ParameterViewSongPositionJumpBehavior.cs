/*
 * Treats a press in the parameter lane as a jump of the playback position until the pointer moves.
 * The first move while Mode is SongPositionJump hands the gesture over to rectangle selection: it
 * switches Mode to RectangleSelect and opens the drag rectangle at _s_PtDownParameterControl. A
 * release without any move sets both the song position and the audio engine's current time to the
 * clicked tick, unless playback or recording is running.
 */
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    public class ParameterViewSongPositionJumpBehavior : ParameterViewBehaviorBase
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
            if (Mode != BehaviorMode.SongPositionJump)
            {
                return;
            }
            var vm = AssociatedObject.DataContext as MusicalEditorViewModel;
            if (vm == null)
            {
                return;
            }
            // Without Ctrl, this parameter's selection is cleared before the rectangle starts, so
            // the rectangle behavior adds to an empty selection; with Ctrl the existing selection
            // is kept for toggling.
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.None)
            {
                vm.SelectAllControlParameter(AssociatedObject.ControlParameterType, false);
                vm.DoUpdateView(this, UpdateViewTypeFlag.ControlParameterSelection);
            }
            // After the mode change this handler no longer runs; later moves and the release are
            // handled by ParameterViewParameterRectangleSelectBehavior.
            Mode = BehaviorMode.RectangleSelect;
            AssociatedObject.BeginDragRectangle(_s_PtDownParameterControl);
        }
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (Mode != BehaviorMode.SongPositionJump)
            {
                return;
            }
            var vm = AssociatedObject.DataContext as MusicalEditorViewModel;
            if (vm?.Sequence == null)
            {
                Mode = BehaviorMode.Idle;
                AssociatedObject.ReleaseMouseCapture();
                return;
            }
            // No jump happens during playback or recording; the gesture just ends. A null
            // AudioEngine counts as not playing.
            if ((App.AudioEngine?.IsPlaying ?? false) || vm.IsRecording())
            {
                Mode = BehaviorMode.Idle;
                AssociatedObject.ReleaseMouseCapture();
                return;
            }
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.None)
            {
                vm.SelectAllControlParameter(AssociatedObject.ControlParameterType, false);
                vm.DoUpdateView(this, UpdateViewTypeFlag.ControlParameterSelection);
            }
            var ptUp = args.GetPosition(AssociatedObject);
            // This tick is absolute, unlike the part-relative ticks used by the selection
            // behaviors.
            var tick = (VSMAbsTick)vm.CalcViewPositionToTick(ptUp.X, false);
            vm.SongPosition = tick;
            // 演奏位置をセット
            var curTime = vm.Sequence.GetMillisecFromTick(VSMAbsTick.Zero, tick);
            App.AudioEngine.CurrentTime = curTime / 1000d;
            Mode = BehaviorMode.Idle;
            AssociatedObject.ReleaseMouseCapture();
        }
        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            if (Mode != BehaviorMode.SongPositionJump)
            {
                return;
            }
            Mode = BehaviorMode.Idle;
        }
    }
}
