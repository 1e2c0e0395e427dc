using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// Click on empty piano roll space. A mouse move turns the gesture into a rectangle select; a
    /// release without a move jumps the song position.
    /// </summary>
    public class PianorollViewSongPositionJumpBehavior : PianorollViewBehaviorBase
    {
        protected override void OnAttached() {
            base.OnAttached();
            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        protected override void OnDetaching() {
            base.OnDetaching();
            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }

        private void OnMouseMove(object sender, MouseEventArgs args) {
            if (Mode != BehaviorMode.SongPositionJump) {
                return;
            }
            MusicalEditorViewModel vm = AssociatedObject.DataContext as MusicalEditorViewModel;
            if (vm == null) {
                return;
            }
            // Without Ctrl the rectangle starts from an empty selection; with Ctrl it adds to the
            // existing one.
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.None) {
                vm.SelectAllNotes(false);
                vm.DoUpdateView(this, UpdateViewTypeFlag.NoteSelection);
            }
            // Switching the mode hands the rest of the drag to the rectangle behavior.
            Mode = BehaviorMode.RectangleSelect;
            AssociatedObject.BeginRectangleSelection(_s_PtDownPianorollView);
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args) {
            if (Mode != BehaviorMode.SongPositionJump) {
                return;
            }
            MusicalEditorViewModel vm = AssociatedObject.DataContext as MusicalEditorViewModel;
            // The position is not moved without a sequence, or during playback or recording.
            if (vm?.Sequence == null || (App.AudioEngine?.IsPlaying ?? false) || vm.IsRecording()) {
                Mode = BehaviorMode.Idle;
                AssociatedObject.ReleaseMouseCapture();
                return;
            }
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.None) {
                vm.SelectAllNotes(false);
                vm.DoUpdateView(this, UpdateViewTypeFlag.NoteSelection);
            }
            // Absolute tick, since the song position is global.
            var tick = (VSMAbsTick)vm.CalcViewPositionToTick(args.GetPosition(AssociatedObject).X, false);
            vm.SongPosition = tick;
            // 演奏位置をセット
            App.AudioEngine.CurrentTime = vm.Sequence.GetMillisecFromTick(VSMAbsTick.Zero, tick) / 1000d;
            Mode = BehaviorMode.Idle;
            AssociatedObject.ReleaseMouseCapture();
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs args) {
            if (Mode != BehaviorMode.SongPositionJump) {
                return;
            }
            Mode = BehaviorMode.Idle;
        }
    }
}
