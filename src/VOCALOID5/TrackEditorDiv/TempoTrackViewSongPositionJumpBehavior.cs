/*
 * Finishes a click on empty tempo track space in arrow mode. On release it moves the song position
 * to the clicked time, unless Ctrl was held at the press or playback or recording is running. The
 * release always ends capture and returns to Idle. Losing capture in any other way also just
 * returns to Idle.
 */
namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    #region using directives

    using System.Windows;
    using System.Windows.Input;
    using Ralleria.VOCALOID.VSM;

    #endregion

    public class TempoTrackViewSongPositionJumpBehavior : TempoTrackViewBehaviorBase
    {
        #region internal methods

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

        #endregion

        #region private methods

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (BehaviorMode.SongPositionJump != Mode)
            {
                return;
            }

            if (!_s_IsPressedCtrlKey && !_vm.IsPlaying && !_vm.IsRecording)
            {
                Point ptOnView = args.GetPosition(AssociatedObject.xCanvasGrid);
                // Positions left of tick zero are clamped to tick 0.
                VSMAbsTick curTick = (VSMAbsTick)System.Math.Max(
                    0, _vm.CalcViewPositionToTick(ptOnView.X, false));

                _vm.SongPosition = curTick;

                double msec = _vm.Sequence.GetMillisecFromTick(VSMAbsTick.Zero, curTick);
                // The tick becomes milliseconds from the start of the sequence and is passed on in
                // seconds, so 1500 ms becomes 1.5.
                App.AudioEngine.CurrentTime = msec / 1000.0;

                ((Application.Current?.MainWindow as MainWindow)
                    ?.xMusicalEditorDiv?.DataContext as MusicalEditorDiv.MusicalEditorViewModel)
                    ?.HorizontalScrollWithSongPosition();
            }

            // Capture is released while still in SongPositionJump, so the LostMouseCapture handler
            // also sets Idle; the end state is the same either way.
            AssociatedObject.ReleaseMouseCapture();
            Mode = BehaviorMode.Idle;
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            if (BehaviorMode.SongPositionJump != Mode)
            {
                return;
            }

            Mode = BehaviorMode.Idle;
        }

        #endregion
    }
}
