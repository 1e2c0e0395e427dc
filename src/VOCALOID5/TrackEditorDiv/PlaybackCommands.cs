/*
 * Three playback commands built on DelegateCommand, each passing Set a can-execute test and an
 * action. Starting playback also starts MIDI keyboard recording in the track editor view model,
 * and stopping it ends recording and writes the recorded notes into parts, so the recorder stays
 * in step with the audio engine only when playback goes through these commands. The repeat command
 * keeps the sequence's loop flag, the main view model's flag and the audio engine's loop switch
 * equal.
 */
using System.Windows;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    /// <summary>
    /// 再生開始コマンド（Space）
    /// </summary>
    public class StartPlayCommand : DelegateCommand
    {
        public StartPlayCommand()
        {
            // Enabled only with an audio engine, an open sequence and no playback running.
            Set(parameter => App.AudioEngine != null && MainVM?.Sequence != null && !App.AudioEngine.IsPlaying,
                parameter =>
                {
                    // Temporary settings are cleared before the engine starts; the recorder starts
                    // last and takes its begin tick from the current song position.
                    MainVM.ClearTemporarySettings();
                    App.AudioEngine.StartPlay();
                    ((Application.Current?.MainWindow as MainWindow)?.xTrackEditorDiv?.DataContext as TrackEditorViewModel)?.StartRealtimeRecorder();
                });
        }

        /// <summary>
        /// Shared lookup, also used by RepeatePlaybackOnOffCommand; it is null when there is no
        /// main window or its DataContext is not a MainViewModel.
        /// </summary>
        internal static MainViewModel MainVM => (Application.Current?.MainWindow as MainWindow)?.DataContext as MainViewModel;
    }

    /// <summary>
    /// 再生停止コマンド（Space）
    /// </summary>
    public class StopPlayCommand : DelegateCommand
    {
        public StopPlayCommand()
        {
            Set(parameter => App.AudioEngine != null && App.AudioEngine.IsPlaying,
                parameter =>
                {
                    // Clearing the recorder ends MIDI recording and writes any recorded notes into
                    // new parts.
                    App.AudioEngine.StopPlay();
                    ((Application.Current?.MainWindow as MainWindow)?.xTrackEditorDiv?.DataContext as TrackEditorViewModel)?.ClearRealtimeRecorder();
                });
        }
    }

    /// <summary>
    /// リピート再生のオン・オフ切り替えコマンド（C）。リピート範囲が無ければオンにしない
    /// </summary>
    public class RepeatePlaybackOnOffCommand : DelegateCommand
    {
        public RepeatePlaybackOnOffCommand()
        {
            // Enabled only when repeat is allowed and a sequence is open.
            Set(parameter => App.AudioEngine != null && StartPlayCommand.MainVM?.Sequence != null && StartPlayCommand.MainVM.IsRepeatEnabled,
                parameter =>
                {
                    MainViewModel vm = StartPlayCommand.MainVM;
                    WIVSMSequence sequence = vm.Sequence;
                    // Turning the loop off always goes through, but turning it on needs a
                    // non-empty loop range. Example: loop off with TickBegin = TickEnd gives
                    // false, which equals the current state, so nothing changes.
                    bool isLoopOn = !sequence.IsLoopOn && sequence.LoopRange.TickBegin != sequence.LoopRange.TickEnd;
                    if (sequence.IsLoopOn != isLoopOn)
                    {
                        // All three flags are set together, then the view is asked to redraw the
                        // repeat marker.
                        sequence.IsLoopOn = isLoopOn;
                        vm.IsRepeatPlayback = isLoopOn;
                        App.AudioEngine.LoopEnabled = isLoopOn;
                        vm.UpdateViewModel?.Invoke(UpdateViewModelKind.RepeatMarker, null);
                    }
                });
        }
    }
}
