/*
 * Two commands that move the repeat end or start marker to the current song position. Each finds
 * the MainViewModel through the application's main window and asks the sequence for a loop range
 * at that position, with a bool selecting the start or end marker. It passes the range to the view
 * model. It then recomputes loop on/off from whether the range is empty, and syncs the sequence,
 * view model and audio engine when that differs.
 */
using System.Windows;

using Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv;

namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <inheritdoc />
    /// <summary>
    /// リピート終了位置変更コマンド。
    /// </summary>
    public class MoveEndMarkerCommand : DelegateCommand
    {
        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public MoveEndMarkerCommand()
        {
            Set(ExecuteBody);
        }

        /// <summary>
        /// 本体処理。
        /// </summary>
        /// <param name="parameter">パラメータ。</param>
        private void ExecuteBody(object parameter)
        {
            // マーカーをレンダリング位置にセットする
            MainViewModel         viewModel = (Application.Current?.MainWindow as MainWindow)?.DataContext as MainViewModel;
            // Any null along the chain gives a null sequence: no application, no main window, a
            // DataContext that is not a MainViewModel, or no sequence loaded. In each case the
            // command does nothing.
            VSM.WIVSMSequence sequence  = viewModel?.Sequence;

            if (sequence == null)
                return;

            // リピート終了位置確定
            VSM.VSMLoopRange loopRange = sequence.CalcLoopRange(false, (int) viewModel.SongPosition);

            // The song position is cast to int before this call. The on/off check below reads
            // sequence.LoopRange after SetLoopRange, not the local loopRange.
            viewModel.SetLoopRange(loopRange);

            // リピートオン状態が変更された時だけ、モデルに反映するようにすると Dirty が変化しなくなってしまう。
            // なので、ここで確実に値を反映している。
            bool isLoopOn = (sequence.LoopRange.TickBegin == sequence.LoopRange.TickEnd) ? false : true;
            // A range whose begin equals its end, such as 1920 to 1920, counts as loop off. Only a
            // change in that state touches the sequence, view model, audio engine and RepeatMarker
            // refresh, and all four are updated together.
            if (sequence.IsLoopOn != isLoopOn)
            {
                sequence.IsLoopOn = isLoopOn;
                viewModel.IsRepeatPlayback = isLoopOn;
                App.AudioEngine.LoopEnabled = isLoopOn;
                // The null-conditional call skips the refresh when no handler is set.
                viewModel.UpdateViewModel?.Invoke(UpdateViewModelKind.RepeatMarker, null);
            }
        }
    }

    /// <inheritdoc />
    /// <summary>
    /// リピート開始位置変更コマンド。
    /// </summary>
    public class MoveStartMarkerCommand : DelegateCommand
    {
        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public MoveStartMarkerCommand()
        {
            Set(ExecuteBody);
        }

        /// <summary>
        /// 本体処理。
        /// </summary>
        /// <param name="parameter">パラメータ。</param>
        private void ExecuteBody(object parameter)
        {
            // マーカーをレンダリング位置にセットする
            MainViewModel         viewModel = (Application.Current?.MainWindow as MainWindow)?.DataContext as MainViewModel;
            VSM.WIVSMSequence sequence  = viewModel?.Sequence;

            if (sequence == null)
                return;

            // リピート開始位置確定
            VSM.VSMLoopRange loopRange = sequence.CalcLoopRange(true, (int)viewModel.SongPosition);

            // Same steps as the end-marker command, except that true is passed to CalcLoopRange.
            viewModel.SetLoopRange(loopRange);

            // リピートオン状態が変更された時だけ、モデルに反映するようにすると Dirty が変化しなくなってしまう。
            // なので、ここで確実に値を反映している。
            bool isLoopOn = (sequence.LoopRange.TickBegin == sequence.LoopRange.TickEnd) ? false : true;
            if (sequence.IsLoopOn != isLoopOn)
            {
                sequence.IsLoopOn = isLoopOn;
                viewModel.IsRepeatPlayback = isLoopOn;
                App.AudioEngine.LoopEnabled = isLoopOn;
                viewModel.UpdateViewModel?.Invoke(UpdateViewModelKind.RepeatMarker, null);
            }
        }
    }
}
