/*
 * Undo command for the main window's sequence. It is enabled only when the main window's
 * MainViewModel has a sequence whose CanUndo returns true. Executing it runs Undo under a wait
 * cursor, marks the transaction dirty, and may then reset the active part and track from the parts
 * the undo left selected.
 */
using System.Windows;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5
{
    public class EditUndoCommand : DelegateCommand
    {
        public EditUndoCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        private bool CanExecuteBody(object parameter)
        {
            var mainWindow = Application.Current?.MainWindow;
            var viewModel = mainWindow?.DataContext as MainViewModel;
            var sequence = viewModel?.Sequence;
            if(sequence == null)
            {
                return false;
            }

            return sequence.CanUndo();
        }

        private void ExecuteBody(object parameter)
        {
            // Ignores the command while OverrideMouseCursor reports a wait, so a second undo
            // cannot start inside one that is still running.
            if (OverrideMouseCursor.IsWaiting)
            {
                return;
            }
            if (!(Application.Current?.MainWindow is MainWindow mainWindow))
            {
                return;
            }

            if (!(mainWindow.DataContext is MainViewModel viewModel) || viewModel.Sequence == null)
            {
                return;
            }
            // Read before the undo because Undo can change it; the value decides below whether the
            // active part is recomputed.
            var prevActivePart = viewModel.ActivePart;

            using (new OverrideMouseCursor(System.Windows.Input.Cursors.Wait))
            {
                viewModel.Sequence?.Undo();
            }

            Transaction.SetDirty();

            var partsToFullSelect = viewModel.Sequence?.SelectedParts;
            if (partsToFullSelect == null)
            {
                return;
            }
            // The active part is recomputed only if none existed before the undo, or if the undo
            // left no parts selected. For example, an active part with 2 parts selected after the
            // undo stays as it was.
            if (prevActivePart == null)
            {
                viewModel.ChangeActivePartAndTrack(partsToFullSelect);
            }
            else if (partsToFullSelect.Count == 0)
            {
                // cancel active part if that have selected parts are nothing when undo command is executed
                viewModel.ChangeActivePartAndTrack(partsToFullSelect);
            }
        }
    }
}
