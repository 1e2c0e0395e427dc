/*
 * Moves the song position to the clicked point of the master track when the button is released
 * while Mode is SongPositionJump. The click X in grid coordinates becomes a tick, clamped at 0,
 * which is stored as the view model's song position. The sequence converts that tick to
 * milliseconds, which are passed to the audio engine in seconds, and the musical editor is asked
 * to scroll to the new position.
 */
using System;
using System.Windows.Input;
using Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    /// <summary>
    /// コントロールの動作を拡張するクラス。
    /// </summary>
    public class MasterTrackViewSongPositionJumpBehavior : MasterTrackViewBehaviorBase
    {
        /// <summary>
        /// The OnAttached for MasterTrackViewSongPositionJumpBehavior.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            this.AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        /// <summary>
        /// The OnDetaching for MasterTrackViewSongPositionJumpBehavior.
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            this.AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }

        /// <summary>
        /// OnMouseLeftButtonUp event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        private void OnMouseLeftButtonUp(
            object sender,
            MouseButtonEventArgs args)
        {
            if (base.Mode != BehaviorMode.SongPositionJump)
            {
                return;
            }

            // With Ctrl held, or while playing or recording, the click changes nothing but still
            // releases capture and returns to Idle.
            if (!_s_IsPressedCtrlKey
                && !_vm.IsPlaying
                && !_vm.IsRecording)
            {
                // マウスクリックした位置からSongPositionを割り出します。
                System.Windows.Point pt = args.GetPosition(this.AssociatedObject.xCanvasGrid);

                // Negative ticks from a click left of the origin are clamped to 0, and the
                // position is snapped to the quantize grid.
                VSMAbsTick songPosition = (VSMAbsTick)Math.Max(
                    0,
                    _vm.CalcViewPositionToTick(
                        pt.X,
                        isQuantize: false));

                // VSMAbstick -> monosecond -> second
                _vm.SongPosition = songPosition;
                // Milliseconds are measured from tick zero, so this is the absolute time of the
                // position; 1500 ms sets CurrentTime to 1.5 seconds.
                double monosecond = _vm.Sequence.GetMillisecFromTick(
                    VSMAbsTick.Zero,
                    songPosition);

                App.AudioEngine.CurrentTime = monosecond / 1000.0;

                // SngPositionが移動したので、スクロールの更新を通知する
                var musicalEditorViewModel = (System.Windows.Application.Current?.MainWindow as MainWindow)?.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;
                // Each null-conditional step quietly skips the scroll when there is no
                // application, the main window is not a MainWindow, or the musical editor or its
                // view model is missing.
                musicalEditorViewModel?.HorizontalScrollWithSongPosition();
            }

            // マウス機能を解除し、モードをもとに戻す。
            this.AssociatedObject.ReleaseMouseCapture();
            // Releasing capture while the mode is still SongPositionJump raises LostMouseCapture,
            // whose handler also sets Idle, so the outcome is the same.
            base.Mode = BehaviorMode.Idle;
        }

        /// <summary>
        /// OnLostMouseCapture event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            if (base.Mode != BehaviorMode.SongPositionJump)
            {
                return;
            }

            base.Mode = BehaviorMode.Idle;
        }
    }
}
