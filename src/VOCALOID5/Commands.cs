/*
 * Implements the Copy, Cut, Paste, Redo and Remove edit commands for the main window, each built
 * on DelegateCommand with its own enable check and action. Copy, Cut, Paste and Remove look at
 * which element holds keyboard focus in the main window. They then send the request either to the
 * track editor's TrackEditorViewModel or to the musical editor's MusicalEditorViewModel. Enabling
 * depends on the sequence's selection flags for Copy, Cut and Remove, and on the clipboard's
 * counts for Paste. Redo ignores focus and works on the whole sequence, then resets the active
 * part. Musical-editor cut and remove run inside a Transaction on the sequence.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

using Ralleria.VOCALOID.VSM;

using Properties = Ralleria.VOCALOID.VOCALOID5.Properties;
using Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv;
using Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv;

namespace Ralleria.VOCALOID.VOCALOID5
{
    #region class EditCopyCommand

    /// <summary>
    /// Copy command whose enabled state follows the kind of view that has focus and whether that
    /// view's data has a selection.
    /// </summary>
    public class EditCopyCommand : DelegateCommand
    {
        public EditCopyCommand()
            : base()
        {
            // Gives the predicate and the action to the base command; both look up the main window
            // again on every call, so the command keeps no state of its own.
            Set(CanExecuteBody, ExecuteBody);
        }

        private bool CanExecuteBody(object parameter)
        {
            MainWindow window = Application.Current?.MainWindow as MainWindow;
            if(window == null)
                return false;

            // The target comes from the main window's focused element; the command parameter is
            // ignored by both bodies.
            IInputElement element = System.Windows.Input.FocusManager.GetFocusedElement(window);

            // With the header view focused, whole tracks are copied, so only the track selection
            // matters here.
            if(element is TrackEditorDiv.HeaderView)
            {
                return window.xTrackEditorDiv?.DataContext is TrackEditorViewModel vm && vm.Sequence?.HasSelectedTrack == true;
            }
            else if(element is TempoTrackView)
            {
                // When global tempo is enabled, the tempo track cannot be copied from. Otherwise
                // control falls through to the shared track-view check below, because that check
                // is a separate if and not part of this chain.
                if(window.xTrackEditorDiv?.DataContext is TrackEditorViewModel vm2 && vm2.Sequence?.GlobalTempo?.IsEnabled == true)
                    return false;
            }
            // Any selected object kind enables copy, whichever track view has focus. For example,
            // a selected panpot point enables copy while the time signature track is focused.
            if(element is TimeSigTrackView || element is TempoTrackView || element is MasterTrackView || element is TrackView)
            {
                TrackEditorViewModel vm = (window.xTrackEditorDiv?.DataContext as TrackEditorViewModel);
                if(vm?.Sequence == null)
                    return false;
                return vm.Sequence.HasSelectedTimeSig || vm.Sequence.HasSelectedTempo ||
                       vm.Sequence.HasSelectedMasterVolume || vm.Sequence.HasSelectedPart ||
                       vm.Sequence.HasSelectedTrackVolume || vm.Sequence.HasSelectedPanpot;
            }
            else if(element is PianorollView)
            {
                // The piano roll and the parameter control use the same rule: at least one
                // selected note or breakpoint.
                MusicalEditorViewModel vm = window.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;
                return vm.HasSelectedNote() || vm.HasSelectedBreakPoint();
            }
            else if(element is ParameterControl)
            {
                MusicalEditorViewModel vm = window.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;
                return vm.HasSelectedNote() || vm.HasSelectedBreakPoint();
            }

            // Any other focused element, or none, leaves copy disabled.
            return false;
        }

        private void ExecuteBody(object parameter)
        {
            MainWindow window = Application.Current?.MainWindow as MainWindow;
            if(window == null)
                return;

            IInputElement element = System.Windows.Input.FocusManager.GetFocusedElement(window);
            // Execute acts only when keyboard focus is within the focused element; CanExecuteBody
            // does not test this.
            if(element.IsKeyboardFocusWithin)
            {
                if(element is TrackEditorDiv.HeaderView)
                {
                    TrackEditorViewModel vm = (window.xTrackEditorDiv?.DataContext as TrackEditorViewModel);
                    vm?.CopySelectedTracksOnHeaderView();
                }
                else if(element is TimeSigTrackView || element is TempoTrackView || element is MasterTrackView || element is TrackView)
                {
                    // The global-tempo test from CanExecuteBody is not repeated here.
                    TrackEditorViewModel vm = (window.xTrackEditorDiv?.DataContext as TrackEditorViewModel);
                    vm?.CopySelectedObjectsOnAllTrackViews();

                }
                else if(element is PianorollView)
                {
                    CopyMusicalEditorParameter(window);
                }
                else if(element is ParameterControl)
                {
                    CopyMusicalEditorParameter(window);
                }
            }
        }

        /// <summary>
        /// The clipboard is emptied before copying so that old and new contents never mix. After a
        /// failed copy it is emptied again, after the error message, so paste sees nothing partial.
        /// </summary>
        private void CopyMusicalEditorParameter(MainWindow mainwin)
        {
            var vm = mainwin?.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;
            if(vm == null)
                return;

            vm.Clipboard.ClearAll();
            bool result = vm.CopySelectedParameter(vm.Clipboard);
            if(!result){
                MessageBoxDeliverer.GeneralError(Application.Current.MainWindow, Properties.Resources.MsgBox_Copy_Error);
                vm.Clipboard.ClearAll();
            }
        }
    }
    #endregion

    #region class EditCutCommand

    /// <summary>
    /// Cut uses the same enable rules as copy; its musical-editor checks also return false when the
    /// view model is missing.
    /// </summary>
    public class EditCutCommand : DelegateCommand
    {
        public EditCutCommand()
            : base()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        private bool CanExecuteBody(object parameter)
        {
            MainWindow window = Application.Current?.MainWindow as MainWindow;
            if(window == null)
                return false;

            IInputElement element = System.Windows.Input.FocusManager.GetFocusedElement(window);
            
            if(element is TrackEditorDiv.HeaderView)
            {
                return window.xTrackEditorDiv?.DataContext is TrackEditorViewModel vm && vm.Sequence?.HasSelectedTrack == true;
            }
            else if(element is TempoTrackView)
            {
                if(window.xTrackEditorDiv?.DataContext is TrackEditorViewModel vm2 && vm2.Sequence?.GlobalTempo?.IsEnabled == true)
                    return false;
            }
            if(element is TimeSigTrackView || element is TempoTrackView || element is MasterTrackView || element is TrackView)
            {
                TrackEditorViewModel vm = (window.xTrackEditorDiv?.DataContext as TrackEditorViewModel);
                if(vm?.Sequence == null)
                    return false;
                return vm.Sequence.HasSelectedTimeSig || vm.Sequence.HasSelectedTempo ||
                       vm.Sequence.HasSelectedMasterVolume || vm.Sequence.HasSelectedPart ||
                       vm.Sequence.HasSelectedTrackVolume || vm.Sequence.HasSelectedPanpot;
            }
            else if(element is PianorollView)
            {
                MusicalEditorViewModel vm = window.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;
                // Comparing with == true turns a null view model (a null result) into false
                // instead of throwing.
                return vm?.HasSelectedNote() == true || vm?.HasSelectedBreakPoint()==true;
            }
            else if(element is ParameterControl)
            {
                MusicalEditorViewModel vm = window.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;
                return (vm?.HasSelectedNote() == true || vm?.HasSelectedBreakPoint()==true);
            }

            return false;
        }

        private void ExecuteBody(object parameter)
        {
            MainWindow window = Application.Current?.MainWindow as MainWindow;
            if(window == null)
                return;

            IInputElement element = System.Windows.Input.FocusManager.GetFocusedElement(window);
            if(element.IsKeyboardFocusWithin)
            {
                if(element is TrackEditorDiv.HeaderView)
                {
                    TrackEditorViewModel vm = (window.xTrackEditorDiv?.DataContext as TrackEditorViewModel);
                    vm?.CutSelectedTracksOnHeaderView();
                }
                else if(element is TimeSigTrackView || element is TempoTrackView || element is MasterTrackView || element is TrackView)
                {
                    TrackEditorViewModel vm = (window.xTrackEditorDiv?.DataContext as TrackEditorViewModel);
                    vm?.CutSelectedObjectsOnAllTrackViews();
                }
                else if(element is PianorollView)
                {
                    CutMusicalEditorParameter(window);
                }
                else if(element is ParameterControl)
                {
                    CutMusicalEditorParameter(window);
                }
            }
        }

        /// <summary>
        /// Copies the selection into the musical clipboard and then removes it. Nothing is removed
        /// unless the copy succeeded, so a failed copy never deletes the selection.
        /// </summary>
        private void CutMusicalEditorParameter(MainWindow mainwin)
        {
            var vm = mainwin?.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;
            // A missing clipboard stops the cut before anything is cleared or changed.
            if(vm == null || vm.Clipboard == null)
                return;

            vm.Clipboard.ClearAll();
            // The copy and the removal share one transaction on the sequence; the using block
            // disposes it on the early return as well.
            using(Transaction transaction = new Transaction(vm.Sequence, false))
            {
                if(vm.CopySelectedParameter(vm.Clipboard))
                {
                    // The transaction's Result records whether the removal succeeded.
                    transaction.Result = vm.RemoveSelectedParameter();
                    if(transaction.Result){
                        // On success the clipboard keeps the cut data for a later paste.
                        return;
                    }
                }
                // When Result is false the clipboard is emptied, so a failed cut leaves nothing to
                // paste.
                if(!transaction.Result)
                    vm.Clipboard.ClearAll();
            }
        }
    }
    #endregion
    #region class EditPasteCommand
    
    /// <summary>
    /// Paste is enabled by what the clipboard holds, not by a selection.
    /// </summary>
    public class EditPasteCommand : DelegateCommand
    {
        public EditPasteCommand()
            : base()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        private bool CanExecuteBody(object parameter)
        {
            MainWindow window = Application.Current?.MainWindow as MainWindow;
            // A missing window or MainViewModel yields a null clipboard, which disables paste.
            WIVSMClipboard clip = (window?.DataContext as MainViewModel)?.Clipboard;
            if(clip == null)
                return false;

            IInputElement element = System.Windows.Input.FocusManager.GetFocusedElement(window);
            if(element is TempoTrackView)
            {
                if((window.xTrackEditorDiv?.DataContext as TrackEditorViewModel).Sequence?.GlobalTempo.IsEnabled == true)
                    return false;
            }
            // In the track editor area, including its ruler and header, clipboard tracks or any
            // copied track-editor object kind enable paste.
            if(element is TrackEditorDiv.RulerView || element is TimeSigTrackView || element is TempoTrackView ||
               element is MasterTrackView || element is TrackEditorDiv.HeaderView || element is TrackView)
            {
                if(0 < clip.NumTrack)
                    return true;

                if(0 < clip.NumTimeSig || 0 < clip.NumTempo || 0 < clip.NumMasterVolume ||
                   0 < clip.NumMidiPart || 0 < clip.NumAudioPart || 0 < clip.NumTrackVolume || 0 < clip.NumPanpot)
                    return true;
            }

            // In the musical editor's ruler, piano roll or parameter control, paste needs copied
            // notes or copied MIDI controller data.
            if(element is MusicalEditorDiv.RulerView || element is PianorollView || element is ParameterControl)
            {
                if(0 < clip.NumNote || clip.HasCopyMidiController())
                    return true;
            }
            return false;
        }

        private void ExecuteBody(object parameter)
        {
            MainWindow window = Application.Current?.MainWindow as MainWindow;
            WIVSMClipboard clip = (window?.DataContext as MainViewModel)?.Clipboard;
            if(clip == null)
                return;

            IInputElement element = System.Windows.Input.FocusManager.GetFocusedElement(window);
            // Only pastes when keyboard focus is within the focused element; the checks below
            // repeat the clipboard tests from CanExecuteBody.
            if(element.IsKeyboardFocusWithin)
            {
                if(element is TrackEditorDiv.RulerView || element is TimeSigTrackView || element is TempoTrackView ||
                   element is MasterTrackView || element is TrackEditorDiv.HeaderView || element is TrackView)
                {
                    // Tracks take priority: if the clipboard holds any tracks, only tracks are
                    // pasted and the object counts are not looked at.
                    if(0 < clip.NumTrack)
                    {
                        // While another operation shows the wait cursor, the paste is skipped.
                        if(OverrideMouseCursor.IsWaiting)
                            return;
                        // The wait cursor is shown only for the paste itself and is restored when
                        // the using block ends.
                        using(var cursor = new OverrideMouseCursor(Cursors.Wait)){
                            // This branch reaches the view model through _vm on the track editor,
                            // not through its DataContext as the other branches do.
                            window.xTrackEditorDiv._vm.PasteTracksOnHeaderView();
                        }

                        return;
                    }
                    if(0 < clip.NumTimeSig || 0 < clip.NumTempo || 0 < clip.NumMasterVolume || 0 < clip.NumMidiPart || 0 < clip.NumAudioPart || 0 < clip.NumTrackVolume || 0 < clip.NumPanpot)
                    {
                        if(OverrideMouseCursor.IsWaiting)
                            return;
                        TrackEditorViewModel vm = (window.xTrackEditorDiv?.DataContext as TrackEditorViewModel);
                        if(vm == null || vm.Sequence == null)
                            return;

                        // Uses the track editor's own clipboard (vm.Clipboard), not the one read
                        // from MainViewModel above.
                        List<WIVSMTrack> selTracks = vm.Sequence.SelectedTracks;
                        // The target is the one selected track when the objects came from one
                        // track and the part types fit; otherwise it is null. Example: one MIDI
                        // track is selected and the clipboard holds 2 MIDI parts and no audio
                        // parts, so dest is that track. If it holds an audio part instead, dest is
                        // null. With no parts at all (only volume or panpot points), a single
                        // selected track of either type qualifies.
                        WIVSMTrack dest = (vm.Clipboard.HasCopiedOneTrackObjects() && selTracks.Count == 1 &&
                                           ((selTracks[0].Type == VSMTrackType.Midi && 0 < vm.Clipboard.NumMidiPart) || 
                                           (selTracks[0].Type == VSMTrackType.Audio && 0 < vm.Clipboard.NumAudioPart) ||
                                           (0 == vm.Clipboard.NumMidiPart && 0 == vm.Clipboard.NumAudioPart))) ? selTracks[0] : null;

                        using(var cursor = new OverrideMouseCursor(Cursors.Wait)){
                            // PasteObjects receives the chosen track or null.
                            vm.PasteObjects(dest);
                        }
                        return;
                    }
                }
                // Reached when focus is not in the track editor, or when the clipboard has nothing
                // the track editor can paste.
                if(element is MusicalEditorDiv.RulerView || element is PianorollView || element is ParameterControl)
                {
                    if(0 < clip.NumNote || clip.HasCopyMidiController())
                    {
                        ((window?.xMusicalEditorDiv?.DataContext) as MusicalEditorViewModel)?.PasteParameter();
                        return;
                    }
                }
            }
        }
    }
    #endregion
    #region class EditRedoCommand

    /// <summary>
    /// Redo does not depend on focus and applies to the whole sequence.
    /// </summary>
    public class EditRedoCommand : DelegateCommand
    {
        public EditRedoCommand()
            : base()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        private bool CanExecuteBody(object parameter)
        {
            // Enabled exactly when a sequence exists and reports that it can redo.
            WIVSMSequence sequence = (Application.Current?.MainWindow?.DataContext as MainViewModel)?.Sequence;
            if(sequence == null)
                return false;

            return sequence.CanRedo();
        }

        private void ExecuteBody(object parameter)
        {
            // Skipped while another operation shows the wait cursor.
            if(OverrideMouseCursor.IsWaiting)
                return;

            MainViewModel main = ((Application.Current?.MainWindow as MainWindow)?.DataContext as MainViewModel);
            if(main?.Sequence == null)
                return;

            // Captured before Redo, so the choice below is based on the active part from before
            // the redo.
            WIVSMPart activePart = main.ActivePart;
            using(new OverrideMouseCursor(Cursors.Wait))
            {
                main.Sequence.Redo();
            }
            // Called after the redo has finished, outside the wait-cursor block.
            Transaction.SetDirty();

            List<WIVSMPart> selectedParts = main.Sequence.SelectedParts;
            // A null list of selected parts leaves the active part untouched.
            if(selectedParts == null)
                return;

            // With no active part before the redo, the active part and track are always reset from
            // the selection. With one, they are reset only when the redo leaves nothing selected.
            // Example: active part A and a redo that leaves 2 parts selected keeps A.
            if(activePart == null)
            {
                main.ChangeActivePartAndTrack(selectedParts);
                return;
            }
            else if(selectedParts.Count == 0)
            {
                main.ChangeActivePartAndTrack(selectedParts);
            }
        }
    }
    #endregion

    #region class EditRemoveCommand

    /// <summary>
    /// Remove command; besides notes and breakpoints, it can delete selected bar parameters in the
    /// musical editor.
    /// </summary>
    public class EditRemoveCommand : DelegateCommand
    {
        public EditRemoveCommand()
            : base()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        private bool CanExecuteBody(object parameter)
        {
            MainWindow window = Application.Current?.MainWindow as MainWindow;
            if(window == null)
                return false;

            IInputElement element = System.Windows.Input.FocusManager.GetFocusedElement(window);
            if(element is TrackEditorDiv.HeaderView)
            {
                // With the header view focused, only the track selection decides whether removal
                // is enabled.
                return (window.xTrackEditorDiv?.DataContext as TrackEditorViewModel)?.Sequence?.HasSelectedTrack == true;
            }
            if(element is TempoTrackView)
            {
                // The tempo track allows removal only in local tempo mode. Copy and cut instead
                // test whether GlobalTempo is enabled.
                if(((window.xTrackEditorDiv?.DataContext as TrackEditorViewModel).LocalTempoMode) == false)
                    return false;
            }
            // A tempo track in local mode falls through to here with the other track views; any
            // selected object kind enables removal.
            if(element is TimeSigTrackView || element is TempoTrackView || element is MasterTrackView || element is TrackView)
            {
                TrackEditorViewModel vm = (window.xTrackEditorDiv?.DataContext as TrackEditorViewModel);
                if(vm?.Sequence == null)
                    return false;
                return vm.Sequence.HasSelectedTimeSig || vm.Sequence.HasSelectedTempo ||
                       vm.Sequence.HasSelectedMasterVolume || vm.Sequence.HasSelectedPart ||
                       vm.Sequence.HasSelectedTrackVolume || vm.Sequence.HasSelectedPanpot;
            }
            else if(element is PianorollView)
            {
                MusicalEditorViewModel vm = (window?.xMusicalEditorDiv?.DataContext) as MusicalEditorViewModel;
                if(vm == null)
                    return false;

                // A selected bar parameter enables removal here, which copy and cut do not check.
                return (vm.HasSelectedNote() || vm.HasSelectedBreakPoint() || vm.HasSelectedBarParameter() == true);
            }
            else if(element is ParameterControl)
            {
                MusicalEditorViewModel vm = (window?.xMusicalEditorDiv?.DataContext) as MusicalEditorViewModel;
                if(vm == null)
                    return false;

                return (vm.HasSelectedNote() || vm.HasSelectedBreakPoint() || vm.HasSelectedBarParameter() == true);
            }

            return false;
        }

        private void ExecuteBody(object parameter)
        {
            MainWindow window = Application.Current?.MainWindow as MainWindow;
            if(window == null)
                return;

            IInputElement element = System.Windows.Input.FocusManager.GetFocusedElement(window);
            // As in the other commands, nothing happens unless keyboard focus is within the
            // focused element.
            if(element.IsKeyboardFocusWithin)
            {
                if(element is TrackEditorDiv.HeaderView)
                {
                    TrackEditorViewModel vm = (window.xTrackEditorDiv?.DataContext as TrackEditorViewModel);
                    vm?.RemoveSelectedTracks();
                }
                else if(element is TimeSigTrackView || element is TempoTrackView || element is MasterTrackView || element is TrackView)
                {
                    TrackEditorViewModel vm = (window.xTrackEditorDiv?.DataContext as TrackEditorViewModel);
                    vm?.RemoveSelectedObjectsOnAllTrackViews();
                }
                else if(element is PianorollView)
                {
                    RemoveMusicalEditorParameter(window);
                }
                else if(element is ParameterControl)
                {
                    RemoveMusicalEditorParameter(window);
                }
            }
        }

        /// <summary>
        /// Removes the musical editor selection inside one transaction and shows an error when
        /// removal reports failure. The clipboard is left unchanged.
        /// </summary>
        private void RemoveMusicalEditorParameter(MainWindow mainwin)
        {
            var vm = mainwin?.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;
            if(vm?.Sequence == null)
                return;

            // Unlike the cut path, the transaction is created with true.
            using(Transaction transaction = new Transaction(vm.Sequence, true))
            {
                // Result carries the removal outcome, and the transaction sees it when the using
                // block disposes it.
                transaction.Result = vm.RemoveSelectedParameter();
                if(!transaction.Result)
                    MessageBoxDeliverer.GeneralError(Application.Current.MainWindow, Properties.Resources.MsgBox_Delete_Error);
            }
        }
    }

    #endregion

}
