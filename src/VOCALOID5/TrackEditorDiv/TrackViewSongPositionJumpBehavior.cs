/*
 * On release in SongPositionJump mode, moves the song position to the clicked tick unless playback
 * or recording is running. It then sets the audio engine's time to match, in seconds, and scrolls
 * the musical editor to the new position.
 */
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    public class TrackViewSongPositionJumpBehavior : TrackViewBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (Mode != BehaviorMode.SongPositionJump) return;

            // Without Ctrl, the active part and track are cleared by passing null.
            if (!_s_IsPressedCtrlKey) _vm.ChangeActivePartAndTrack(null);

            if ((!_vm.IsPlaying) && (!_vm.IsRecording))
            {
                var ptDragTo = args.GetPosition(AssociatedObject.xGuideCanvas);
                // The pointer's X on xGuideCanvas becomes a tick clamped at zero, so a click left
                // of the start jumps to tick 0.
                var newSongPosition = (VSMAbsTick)System.Math.Max(0, _vm.CalcViewPositionToTick(ptDragTo.X, false));
                _vm.SongPosition = newSongPosition;
                var songPositionTimeMilliseconds = _vm.Sequence.GetMillisecFromTick(VSMAbsTick.Zero, newSongPosition);
                // Milliseconds from tick zero become seconds: 1500 ms sets CurrentTime to 1.5.
                App.AudioEngine.CurrentTime = songPositionTimeMilliseconds / 1000.0;

                // If the main window is not a MainWindow, or the editor's DataContext is not a
                // MusicalEditorViewModel, the scroll is skipped.
                var mainWindowVm = System.Windows.Application.Current?.MainWindow as MainWindow;
                var compEditorVm = mainWindowVm?.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;
                compEditorVm?.HorizontalScrollWithSongPosition();
            }

            AssociatedObject.ReleaseMouseCapture();
            Mode = BehaviorMode.Idle;
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            if (Mode != BehaviorMode.SongPositionJump) return;
            Mode = BehaviorMode.Idle;
        }
    }
}
