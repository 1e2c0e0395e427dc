/*
 * Implements the track editor's Edit menu commands (copy, cut, paste, delete, select all, and
 * select-all for the master volume, tempo and time signature tracks) as DelegateCommand
 * subclasses. Each constructor passes a can-execute body and an execute body to Set. Neither body
 * keeps state: each call looks up the main window, takes the TrackEditorViewModel from the track
 * editor's DataContext, and then routes by which element holds logical focus. Depending on that
 * element, a command acts on the header view's track list or on the objects in the track-area
 * views. Execute bodies also return early unless keyboard focus lies within the focused element,
 * and the view model does the actual work.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    /// <summary>
    /// 編集からコピーを行うコマンド
    /// </summary>
    public class EditCopyCommand : DelegateCommand
    {
        public EditCopyCommand()
        {
            // Hands both private bodies to the DelegateCommand base as the command's can-execute
            // test and action.
            Set(CanExecuteBody, ExecuteBody);
        }

        /// <summary>
        /// Enabled only when a sequence is loaded. With the header view focused, the result depends
        /// on track selection. With a track-area view focused, it depends on whether any time
        /// signature, tempo, master volume, part, track volume or panpot event is selected. Any
        /// other focus disables the command.
        /// </summary>
        private bool CanExecuteBody(object parameter)
        {
            var mainWindow = App.Current?.MainWindow as MainWindow;
            var vm = mainWindow?.xTrackEditorDiv?.DataContext as TrackEditorViewModel;
            if (vm?.Sequence == null) return false;

            // The header view is checked first, so there a track selection alone decides the
            // result, regardless of selected events.
            if (FocusManager.GetFocusedElement(mainWindow) is HeaderView)
            {
                return vm.Sequence.HasSelectedTrack;
            }

            // Outside local tempo mode a focused tempo track disables the command before the
            // shared check below; in local tempo mode it falls through to that check.
            if (FocusManager.GetFocusedElement(mainWindow) is TempoTrackView)
            {
                if (!vm.LocalTempoMode) return false;
            }

            if (FocusManager.GetFocusedElement(mainWindow) is TimeSigTrackView ||
                FocusManager.GetFocusedElement(mainWindow) is TempoTrackView ||
                FocusManager.GetFocusedElement(mainWindow) is MasterTrackView ||
                FocusManager.GetFocusedElement(mainWindow) is TrackView)
            {
                // Any one kind of selected event enables the command, even a kind the focused view
                // does not show, because the execute body calls one view-model method for all four
                // view types.
                return vm.Sequence.HasSelectedTimeSig ||
                    vm.Sequence.HasSelectedTempo ||
                    vm.Sequence.HasSelectedMasterVolume ||
                    vm.Sequence.HasSelectedPart ||
                    vm.Sequence.HasSelectedTrackVolume ||
                    vm.Sequence.HasSelectedPanpot;
            }
            return false;
        }

        /// <summary>
        /// Dispatches on the same focused element as the can-execute test. The header view copies
        /// the selected tracks, any of the four track-area views copies the selected objects, and
        /// any other focus does nothing.
        /// </summary>
        private void ExecuteBody(object parameter)
        {
            var mainWindow = App.Current?.MainWindow as MainWindow;
            var vm = mainWindow?.xTrackEditorDiv?.DataContext as TrackEditorViewModel;
            if (vm == null) return;

            var element = FocusManager.GetFocusedElement(mainWindow);
            // Skips the copy when keyboard focus is not inside the focused element, such as when
            // only logical focus remains in the main window's focus scope.
            if (!element.IsKeyboardFocusWithin) return;

            if (element is HeaderView)
            {
                vm.CopySelectedTracksOnHeaderView();
                return;
            }
            if (element is TimeSigTrackView ||
                element is TempoTrackView ||
                element is MasterTrackView ||
                element is TrackView)
            {
                vm.CopySelectedObjectsOnAllTrackViews();
                return;
            }
        }
    }

    /// <summary>
    /// 編集からカットを行うコマンド
    /// </summary>
    public class EditCutCommand : DelegateCommand
    {
        public EditCutCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        /// <summary>
        /// Follows the same enabling rules as the copy command: header view focus depends on track
        /// selection, a tempo track needs local tempo mode, and the four track-area views need at
        /// least one selected event of any kind.
        /// </summary>
        private bool CanExecuteBody(object parameter)
        {
            var mainWindow = App.Current?.MainWindow as MainWindow;
            var vm = mainWindow?.xTrackEditorDiv?.DataContext as TrackEditorViewModel;
            if (vm?.Sequence == null) return false;

            if (FocusManager.GetFocusedElement(mainWindow) is HeaderView)
            {
                return vm.Sequence.HasSelectedTrack;
            }

            if (FocusManager.GetFocusedElement(mainWindow) is TempoTrackView)
            {
                if (!vm.LocalTempoMode) return false;
            }

            if (FocusManager.GetFocusedElement(mainWindow) is TimeSigTrackView ||
                FocusManager.GetFocusedElement(mainWindow) is TempoTrackView ||
                FocusManager.GetFocusedElement(mainWindow) is MasterTrackView ||
                FocusManager.GetFocusedElement(mainWindow) is TrackView)
            {
                return vm.Sequence.HasSelectedTimeSig ||
                    vm.Sequence.HasSelectedTempo ||
                    vm.Sequence.HasSelectedMasterVolume ||
                    vm.Sequence.HasSelectedPart ||
                    vm.Sequence.HasSelectedTrackVolume ||
                    vm.Sequence.HasSelectedPanpot;
            }
            return false;
        }

        /// <summary>
        /// Cuts the selected tracks when the header view is focused, or the selected objects of all
        /// track views when a track-area view is focused. Returns early without a view model or
        /// without keyboard focus inside the element.
        /// </summary>
        private void ExecuteBody(object parameter)
        {
            var mainWindow = App.Current?.MainWindow as MainWindow;
            var vm = mainWindow?.xTrackEditorDiv?.DataContext as TrackEditorViewModel;
            if (vm == null) return;

            var element = FocusManager.GetFocusedElement(mainWindow);
            if (!element.IsKeyboardFocusWithin) return;

            if (element is HeaderView)
            {
                vm.CutSelectedTracksOnHeaderView();
                return;
            }

            if (element is TimeSigTrackView ||
                element is TempoTrackView ||
                element is MasterTrackView ||
                element is TrackView)
            {
                vm.CutSelectedObjectsOnAllTrackViews();
                return;
            }
        }
    }

    /// <summary>
    /// 編集から貼り付けを行うコマンド
    /// </summary>
    public class EditPasteCommand : DelegateCommand
    {
        public EditPasteCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        /// <summary>
        /// Unlike copy and cut, paste depends on what the clipboard holds rather than on the
        /// selection. The ruler view also counts as a target alongside the header and track-area
        /// views.
        /// </summary>
        private bool CanExecuteBody(object parameter)
        {
            var mainWindow = App.Current?.MainWindow as MainWindow;
            var vm = mainWindow?.xTrackEditorDiv?.DataContext as TrackEditorViewModel;
            if (vm == null) return false;
            var element = FocusManager.GetFocusedElement(mainWindow);
            // A focused tempo track outside local tempo mode blocks pasting, even when the
            // clipboard holds tempo events.
            if (element is TempoTrackView && !vm.LocalTempoMode)
                return false;

            // The clipboard is read from the main window's own view model, not from the track
            // editor view model found above.
            WIVSMClipboard cb = mainWindow._vm.Clipboard;

            if (FocusManager.GetFocusedElement(mainWindow) is RulerView ||
                FocusManager.GetFocusedElement(mainWindow) is TimeSigTrackView ||
                FocusManager.GetFocusedElement(mainWindow) is TempoTrackView ||
                FocusManager.GetFocusedElement(mainWindow) is MasterTrackView ||
                FocusManager.GetFocusedElement(mainWindow) is HeaderView ||
                FocusManager.GetFocusedElement(mainWindow) is TrackView)
            {
                // Any copied track enables paste; otherwise at least one event or part of any kind
                // must be on the clipboard.
                if (cb.NumTrack > 0)
                    return true;
                if (cb.NumTempo > 0 || cb.NumTimeSig > 0 || cb.NumMasterVolume > 0 ||
                    cb.NumMidiPart > 0 || cb.NumAudioPart > 0 || cb.NumTrackVolume > 0 || cb.NumPanpot > 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Tracks take priority. If the clipboard holds any track, tracks are pasted whichever
        /// accepted view is focused, and event data is only pasted when no track is on the
        /// clipboard.
        /// </summary>
        private void ExecuteBody(object parameter)
        {
            var mainWindow = App.Current?.MainWindow as MainWindow;
            WIVSMClipboard cb = mainWindow?._vm?.Clipboard;
            if (cb == null) return;

            var element = FocusManager.GetFocusedElement(mainWindow);
            if (!element.IsKeyboardFocusWithin) return;

            if (FocusManager.GetFocusedElement(mainWindow) is RulerView ||
                FocusManager.GetFocusedElement(mainWindow) is TimeSigTrackView ||
                FocusManager.GetFocusedElement(mainWindow) is TempoTrackView ||
                FocusManager.GetFocusedElement(mainWindow) is MasterTrackView ||
                FocusManager.GetFocusedElement(mainWindow) is HeaderView ||
                FocusManager.GetFocusedElement(mainWindow) is TrackView)
            {
                if (cb.NumTrack > 0)
                {
                    // Returns without pasting while a wait cursor override is already active.
                    if (OverrideMouseCursor.IsWaiting) return;

                    // The wait cursor stays for the whole paste and is released when the using
                    // block disposes the override, even if the paste throws.
                    using (new OverrideMouseCursor(Cursors.Wait))
                    {
                        mainWindow.xTrackEditorDiv._vm.PasteTracksOnHeaderView();
                    }
                    return;
                }
                else if (cb.NumTimeSig > 0 || cb.NumTempo > 0 || cb.NumMasterVolume > 0 ||
                    cb.NumMidiPart > 0 || cb.NumAudioPart > 0 || cb.NumTrackVolume > 0 || cb.NumPanpot > 0)
                {
                    if (OverrideMouseCursor.IsWaiting) return;

                    TrackEditorViewModel vm = mainWindow?.xTrackEditorDiv?.DataContext as TrackEditorViewModel;
                    // Without a selected-track list nothing is pasted.
                    if (vm?.Sequence?.SelectedTracks == null) return;
                    // The paste target is the single selected track only when exactly one track is
                    // selected, HasCopiedOneTrackObjects is true, and the part types fit. A
                    // selected MIDI track with MIDI parts on the clipboard qualifies. So does any
                    // single track when the clipboard holds no parts, only volumes or panpots. A
                    // selected audio track with only MIDI parts copied, or two selected tracks,
                    // give null.
                    WIVSMTrack selectedTrack = vm.Sequence.SelectedTracks.Count == 1 &&
                        vm.Clipboard.HasCopiedOneTrackObjects() &&
                        ((vm.Sequence.SelectedTracks[0].Type == VSMTrackType.Midi && 0 < vm.Clipboard.NumMidiPart) ||
                        (vm.Sequence.SelectedTracks[0].Type == VSMTrackType.Audio && 0 < vm.Clipboard.NumAudioPart) ||
                        (0 == vm.Clipboard.NumMidiPart && 0 == vm.Clipboard.NumAudioPart)) ?
                        vm.Sequence.SelectedTracks[0] : null;

                    using (new OverrideMouseCursor(Cursors.Wait))
                    {
                        vm.PasteObjects(selectedTrack);
                    }
                }
            }
        }
    }

    /// <summary>
    /// 編集から削除を行うコマンド
    /// </summary>
    public class EditRemoveCommand : DelegateCommand
    {
        public EditRemoveCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        /// <summary>
        /// Uses the same enabling rules as copy and cut.
        /// </summary>
        private bool CanExecuteBody(object parameter)
        {
            var mainWindow = App.Current?.MainWindow as MainWindow;
            var vm = mainWindow?.xTrackEditorDiv?.DataContext as TrackEditorViewModel;
            if (vm?.Sequence == null) return false;

            if (FocusManager.GetFocusedElement(mainWindow) is HeaderView)
            {
                return vm.Sequence.HasSelectedTrack;
            }

            if (FocusManager.GetFocusedElement(mainWindow) is TempoTrackView)
            {
                if (!vm.LocalTempoMode) return false;
            }

            if (FocusManager.GetFocusedElement(mainWindow) is TimeSigTrackView ||
                FocusManager.GetFocusedElement(mainWindow) is TempoTrackView ||
                FocusManager.GetFocusedElement(mainWindow) is MasterTrackView ||
                FocusManager.GetFocusedElement(mainWindow) is TrackView)
            {
                return vm.Sequence.HasSelectedTimeSig ||
                    vm.Sequence.HasSelectedTempo ||
                    vm.Sequence.HasSelectedMasterVolume ||
                    vm.Sequence.HasSelectedPart ||
                    vm.Sequence.HasSelectedTrackVolume ||
                    vm.Sequence.HasSelectedPanpot;
            }
            return false;
        }

        /// <summary>
        /// Deletes the selected tracks from the header view, or the selected objects of all track
        /// views, using the same focus dispatch as copy.
        /// </summary>
        private void ExecuteBody(object parameter)
        {
            var mainWindow = App.Current?.MainWindow as MainWindow;
            var vm = mainWindow?.xTrackEditorDiv?.DataContext as TrackEditorViewModel;
            if (vm == null) return;

            var element = FocusManager.GetFocusedElement(mainWindow);
            if (!element.IsKeyboardFocusWithin) return;

            if (element is HeaderView)
            {
                vm.RemoveSelectedTracks();
                return;
            }
            if (element is TimeSigTrackView ||
                 element is TempoTrackView ||
                 element is MasterTrackView ||
                 element is TrackView)
            {
                vm.RemoveSelectedObjectsOnAllTrackViews();
                return;
            }
        }
    }

    /// <summary>
    /// 編集から全てを選択を行うコマンド
    /// </summary>
    public class EditSelectAllCommand : DelegateCommand
    {
        public EditSelectAllCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        /// <summary>
        /// Tests whether there is anything to select. With the header view focused, at least one
        /// track must exist. With a track-area view focused, there must be an event on an unfolded
        /// time signature, tempo or master volume track, or any part, volume or panpot on any
        /// track.
        /// </summary>
        private bool CanExecuteBody(object parameter)
        {
            var mainWindow = App.Current?.MainWindow as MainWindow;
            var vm = mainWindow?.xTrackEditorDiv?.DataContext as TrackEditorViewModel;
            if (vm?.Sequence == null) return false;

            if (FocusManager.GetFocusedElement(mainWindow) is HeaderView)
            {
                return vm.Sequence.NumTrack > 0;
            }

            // As with the other commands, a tempo track outside local tempo mode disables the
            // command.
            if (FocusManager.GetFocusedElement(mainWindow) is TempoTrackView && !vm.LocalTempoMode)
                return false;

            if (FocusManager.GetFocusedElement(mainWindow) is TimeSigTrackView ||
                FocusManager.GetFocusedElement(mainWindow) is TempoTrackView ||
                FocusManager.GetFocusedElement(mainWindow) is MasterTrackView ||
                FocusManager.GetFocusedElement(mainWindow) is TrackView)
            {
                WIVSMSequence seq = vm.Sequence;
                if (!seq.IsTimeSigTrackFolded && 0 < seq.NumTimeSigs)
                    return true;
                if (!seq.IsTempoTrackFolded && 0 < seq.NumTempos)
                    return true;
                if (!seq.IsMasterVolumeTrackFolded && 0 < seq.NumMasterVolumes)
                    return true;
                // Track contents are checked regardless of folding. A sequence with three tempo
                // events on a folded tempo track and no parts, volumes or panpots gives false.
                foreach (WIVSMTrack track in seq.Tracks)
                {
                    if (0 < track.NumParts || 0 < track.NumVolumes || 0 < track.NumPanpots)
                        return true;
                }
                return false;
            }
            return false;
        }

        private void ExecuteBody(object parameter)
        {
            var mainWindow = App.Current?.MainWindow as MainWindow;
            var vm = mainWindow?.xTrackEditorDiv?.DataContext as TrackEditorViewModel;
            if (vm?.Sequence == null) return;

            var element = FocusManager.GetFocusedElement(mainWindow);
            if (!element.IsKeyboardFocusWithin) return;

            // Selects every track, then sends a TrackSelection update through the view model.
            if (element is HeaderView)
            {
                vm.SelectAllTracks(true);
                vm.DoUpdateView(this, UpdateViewTypeFlag.TrackSelection);
                return;
            }

            if (element is TimeSigTrackView ||
                element is TempoTrackView ||
                element is MasterTrackView ||
                element is TrackView)
            {
                // Folded global tracks are left out, matching the can-execute test, so their
                // hidden events are not selected.
                if (!vm.Sequence.IsTimeSigTrackFolded)
                    vm.SelectAllTimeSigs(true);
                if (!vm.Sequence.IsTempoTrackFolded)
                    vm.SelectAllTempos(true);
                if (!vm.Sequence.IsMasterVolumeTrackFolded)
                    vm.SelectAllMasterVolumes(true);

                vm.SelectAllObjectsOnTrackView();
                // A single AllParameterSelection update follows all the selection changes rather
                // than one update per kind.
                vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelection);
                return;
            }
        }
    }

    /// <summary>
    /// マスタートラック全て選択コマンド
    /// </summary>
    public class EditSelectAllMasterVolumesCommand : DelegateCommand
    {
        public EditSelectAllMasterVolumesCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }
        /// <summary>
        /// Enabled only when the master track is focused, unfolded and holds at least one master
        /// volume event.
        /// </summary>
        private bool CanExecuteBody(object parameter)
        {
            var mainWindow = App.Current?.MainWindow as MainWindow;
            var vm = mainWindow?.xTrackEditorDiv?.DataContext as TrackEditorViewModel;
            if (vm?.Sequence == null) return false;

            var element = FocusManager.GetFocusedElement(mainWindow);
            return element is MasterTrackView &&
                    !vm.Sequence.IsMasterVolumeTrackFolded &&
                    0 < vm.Sequence.NumMasterVolumes;
        }

        private void ExecuteBody(object parameter)
        {
            var mainWindow = App.Current?.MainWindow as MainWindow;
            var vm = mainWindow?.xTrackEditorDiv?.DataContext as TrackEditorViewModel;
            if (vm?.Sequence == null) return;

            var element = FocusManager.GetFocusedElement(mainWindow);
            if (!element.IsKeyboardFocusWithin) return;

            if (element is MasterTrackView)
            {
                // Folding is checked again here. A folded master track selects nothing and sends
                // no update.
                if (!vm.Sequence.IsMasterVolumeTrackFolded)
                {
                    vm.SelectAllMasterVolumes(true);
                    vm.DoUpdateView(this, UpdateViewTypeFlag.MasterVolumeSelection);
                }
                return;
            }
        }
    }

    /// <summary>
    /// テンポトラック全て選択コマンド
    /// </summary>
    public class EditSelectAllTemposCommand : DelegateCommand
    {
        public EditSelectAllTemposCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }
        /// <summary>
        /// Enabled only when the tempo track is focused, local tempo mode is on, the track is
        /// unfolded and it holds at least one tempo event.
        /// </summary>
        private bool CanExecuteBody(object parameter)
        {
            var mainWindow = App.Current?.MainWindow as MainWindow;
            var vm = mainWindow?.xTrackEditorDiv?.DataContext as TrackEditorViewModel;
            if (vm?.Sequence == null) return false;

            if (FocusManager.GetFocusedElement(mainWindow) is TempoTrackView)
            {
                if (!vm.LocalTempoMode) return false;
                return !vm.Sequence.IsTempoTrackFolded && 0 != vm.Sequence.NumTempos;
            }
            return false;
        }

        private void ExecuteBody(object parameter)
        {
            var mainWindow = App.Current?.MainWindow as MainWindow;
            var vm = mainWindow?.xTrackEditorDiv?.DataContext as TrackEditorViewModel;
            if (vm?.Sequence == null) return;

            var element = FocusManager.GetFocusedElement(mainWindow);
            if (!element.IsKeyboardFocusWithin) return;

            if (element is TempoTrackView)
            {
                // A folded tempo track selects nothing and sends no update; otherwise all tempos
                // are selected and a TempoSelection update follows.
                if (!vm.Sequence.IsTempoTrackFolded)
                {
                    vm.SelectAllTempos(true);
                    vm.DoUpdateView(this, UpdateViewTypeFlag.TempoSelection);
                }
                return;
            }
        }
    }

    /// <summary>
    /// 拍子トラック全て選択コマンド
    /// </summary>
    public class EditSelectAllTimeSigsCommand : DelegateCommand
    {
        public EditSelectAllTimeSigsCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }
        /// <summary>
        /// Enabled only when the time signature track is focused, unfolded and holds at least one
        /// event.
        /// </summary>
        private bool CanExecuteBody(object parameter)
        {
            var mainWindow = App.Current?.MainWindow as MainWindow;
            var vm = mainWindow?.xTrackEditorDiv?.DataContext as TrackEditorViewModel;
            if (vm?.Sequence == null) return false;

            var element = FocusManager.GetFocusedElement(mainWindow);
            return element is TimeSigTrackView &&
                    !vm.Sequence.IsTimeSigTrackFolded &&
                    0 < vm.Sequence.NumTimeSigs;
        }

        private void ExecuteBody(object parameter)
        {
            var mainWindow = App.Current?.MainWindow as MainWindow;
            var vm = mainWindow?.xTrackEditorDiv?.DataContext as TrackEditorViewModel;
            if (vm?.Sequence == null) return;

            var element = FocusManager.GetFocusedElement(mainWindow);
            if (!element.IsKeyboardFocusWithin) return;

            if (element is TimeSigTrackView)
            {
                // A folded time signature track selects nothing and sends no update.
                if (!vm.Sequence.IsTimeSigTrackFolded)
                {
                    vm.SelectAllTimeSigs(true);
                    vm.DoUpdateView(this, UpdateViewTypeFlag.TimeSigSelection);
                }
                return;
            }
        }
    }
}
