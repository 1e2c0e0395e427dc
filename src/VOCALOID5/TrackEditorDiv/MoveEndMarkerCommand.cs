/*
 * Moves the loop range's end to the current song position. The range is taken from the sequence,
 * edited and normalized. Only if the sequence accepts it is the range sent to the audio engine,
 * looping switched on when it was off, and the repeat markers refreshed.
 */
using System;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv {
  public class MoveEndMarkerCommand : DelegateCommand {
    public MoveEndMarkerCommand() : base() {
      this.Set(ExecuteBody);
    }

    void ExecuteBody(Object parameter) {
      MainWindow? topWnd = System.Windows.Application.Current?.MainWindow as MainWindow;
      MainViewModel? mvm = topWnd?.DataContext as MainViewModel;
      Ralleria.VOCALOID.VSM.WIVSMSequence? _sequence = mvm?.Sequence;
      // With no main view model or sequence, the command does nothing.
      if (_sequence == null) {
        return;
      }

      VSMLoopRange range = _sequence.LoopRange;
      range.TickEnd = (int)mvm!.SongPosition;
      range.Normalize();
      if (_sequence.SetLoopRange(range)) {
        App.AudioEngine!.VESetLoopRange(_sequence, range);

        if (_sequence.IsLoopOn == false) {
          _sequence.IsLoopOn = true;
          mvm.IsRepeatPlayback = true;
          App.AudioEngine!.LoopEnabled = true;
        }
        mvm.UpdateViewModel?.Invoke(UpdateViewModelKind.RepeatMarker, null);
      }
    }
  }
}
