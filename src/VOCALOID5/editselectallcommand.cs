/*
 * Select-all command that acts on whichever view holds focus in the main window. CanExecuteBody
 * reads the focused element and the MainViewModel's sequence to decide whether there is anything
 * to select. ExecuteBody switches on the same element kinds and calls the select methods of the
 * track editor's or musical editor's view model. It then asks that view model to update the view.
 * Any other focused element, or none, leaves the command disabled.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows;
using Ralleria.VOCALOID.VSM;
using System;
using Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv;
using Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv;

namespace Ralleria.VOCALOID.VOCALOID5
{
    public class EditSelectAllCommand : DelegateCommand
    {
        public EditSelectAllCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        private bool CanExecuteBody(object parameter)
        {
            var mainWindow = Application.Current?.MainWindow as MainWindow;
            var viewModel = mainWindow?.DataContext as MainViewModel;
            if (viewModel?.Sequence is null)
            {
                return false;
            }

            // Returns the element with logical focus in the main window's focus scope; its type
            // alone picks the branch below.
            var focusedElement = FocusManager.GetFocusedElement(mainWindow);
            switch (focusedElement)
            {
                case HeaderView _:
                    {
                        // With the track header focused, the command is enabled when at least one
                        // track exists.
                        return viewModel.Sequence.NumTrack > 0;
                    }
                case TimeSigTrackView _:
                case TempoTrackView _:
                case MasterTrackView _:
                case TrackView _:
                    {
                        // With the tempo view focused, the command is disabled while the global
                        // tempo is enabled, even if other tracks hold objects. A null GlobalTempo
                        // counts as not enabled.
                        if (focusedElement is TempoTrackView)
                        {
                            var globalTempo = viewModel.Sequence.GlobalTempo?.IsEnabled ?? false;
                            if (globalTempo)
                            {
                                return false;
                            }
                        }

                        var sequnece = viewModel.Sequence;
                        if (sequnece == null)
                        {
                            return false;
                        }

                        // A special track counts only when it is unfolded and has entries. For
                        // example, a folded time-signature track with 3 entries and an unfolded
                        // tempo track with 0 entries both fall through to the master volume check.
                        bool folded = sequnece.IsTimeSigTrackFolded;
                        if (!folded && sequnece.NumTimeSigs > 0)
                        {
                            return true;
                        }

                        folded = sequnece.IsTempoTrackFolded;
                        if (!folded && sequnece.NumTempos > 0)
                        {
                            return true;
                        }

                        folded = sequnece.IsMasterVolumeTrackFolded;
                        if (!folded && sequnece.NumMasterVolumes > 0)
                        {
                            return true;
                        }

                        // Enabled when any track has at least one part, volume or panpot entry;
                        // the first such track ends the search.
                        foreach (var track in sequnece.Tracks)
                        {
                            if (0 < track.NumParts)
                            {
                                return true;
                            }

                            if (0 < track.NumVolumes)
                            {
                                return true;
                            }

                            if (0 < track.NumPanpots)
                            {
                                return true;
                            }
                        }
                    }
                    // Reached when neither the special tracks nor any track had something
                    // selectable.
                    return false;
                case PianorollView _:
                    {
                        // The piano roll needs the active part to be a WIVSMMidiPart. It is
                        // enabled when the part has notes or any VSMControllerType has at least
                        // one controller entry.
                        var part = viewModel?.ActivePart as WIVSMMidiPart;
                        if (part == null)
                        {
                            return false;
                        }
                        if (part.NumNotes > 0)
                        {
                            return true;
                        }

                        foreach (VSMControllerType type in Enum.GetValues(typeof(VSMControllerType)))
                        {
                            if (part.GetNumController(type) > 0)
                            {
                                return true;
                            }
                        }
                        return false;
                    }
                case ParameterControl _:
                    {
                        // The parameter control uses the same test as the piano roll, on the same
                        // active part.
                        var part = viewModel?.ActivePart as WIVSMMidiPart;
                        if (part == null)
                        {
                            return false;
                        }
                        if (part.NumNotes > 0)
                        {
                            return true;
                        }

                        foreach (VSMControllerType type in Enum.GetValues(typeof(VSMControllerType)))
                        {
                            if (part.GetNumController(type) > 0)
                            {
                                return true;
                            }
                        }
                        return false;
                    }
            }
            return false;
        }

        private void ExecuteBody(object parameter)
        {
            if (!(Application.Current?.MainWindow is MainWindow mainWindow))
            {
                return;
            }

            var focusedElement = FocusManager.GetFocusedElement(mainWindow);
            // Acts only when keyboard focus is inside the focused element, so a view with logical
            // focus but no keyboard focus does nothing.
            if (!focusedElement.IsKeyboardFocusWithin)
            {
                return;
            }

            switch (focusedElement)
            {
                case HeaderView _:
                    {
                        // Execution uses the track editor's own view model, while CanExecuteBody
                        // uses the MainViewModel.
                        var viewModel = mainWindow.xTrackEditorDiv?.DataContext as TrackEditorViewModel;
                        viewModel?.SelectAllTracks(true);
                        viewModel.DoUpdateView(this, TrackEditorDiv.UpdateViewTypeFlag.TrackSelection);
                        return;
                    }
                case TimeSigTrackView _:
                case TempoTrackView _:
                case MasterTrackView _:
                case TrackView _:
                    {
                        var viewModel = mainWindow.xTrackEditorDiv?.DataContext as TrackEditorViewModel;
                        if (viewModel?.Sequence is null)
                        {
                            return;
                        }
                        // Mirrors CanExecuteBody: entries on folded special tracks are left
                        // unselected.
                        if (!viewModel.Sequence.IsTimeSigTrackFolded)
                        {
                            viewModel.SelectAllTimeSigs(true);
                        }
                        if (!viewModel.Sequence.IsTempoTrackFolded)
                        {
                            viewModel.SelectAllTempos(true);
                        }
                        if (!viewModel.Sequence.IsMasterVolumeTrackFolded)
                        {
                            viewModel.SelectAllMasterVolumes(true);
                        }
                        // Selects the objects on the track view after the special tracks, then one
                        // AllParameterSelection update covers all of these selection changes.
                        viewModel.SelectAllObjectsOnTrackView();
                        viewModel.DoUpdateView(this, TrackEditorDiv.UpdateViewTypeFlag.AllParameterSelection);
                        return;
                    }
                case PianorollView _:
                    {
                        var viewModel = mainWindow.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;
                        // SelectAll and the update run only when the musical editor has a
                        // MusicalEditorViewModel; otherwise the command does nothing.
                        viewModel?.SelectAll();
                        if (viewModel == null)
                        {
                            return;
                        }
                        viewModel.DoUpdateView(this, MusicalEditorDiv.UpdateViewTypeFlag.AllParameterSelection);
                        return;
                    }
                case ParameterControl _:
                    {
                        // Same steps as the piano roll branch, on the musical editor's view model.
                        var viewModel = mainWindow.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;
                        viewModel?.SelectAll();
                        if (viewModel == null)
                        {
                            return;
                        }
                        viewModel.DoUpdateView(this, MusicalEditorDiv.UpdateViewTypeFlag.AllParameterSelection);
                        return;
                    }
            }
        }
    }
}
