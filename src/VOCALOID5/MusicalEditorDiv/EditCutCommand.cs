/*
 * Cut command for the musical editor, enabled under the same focus, selection and Emotion-mode
 * rules as copy. The cut empties the clipboard, copies the selection, and removes it only after
 * the copy succeeds. Both steps run inside one Transaction on the sequence, whose Result records
 * whether both steps succeeded.
 */
using System.Windows;
using System.Windows.Input;

using Utl = Ralleria.VOCALOID.VOCALOID5;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    public class EditCutCommand : DelegateCommand
    {
        public EditCutCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        private bool CanExecuteBody(object parameter)
        {
            var mainWindow = Application.Current?.MainWindow as MainWindow;
            if (mainWindow?.xMusicalEditorDiv == null)
            {
                return false;
            }

            var mehvm = mainWindow?.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;
            if (mehvm == null)
            {
                return false;
            }

            var focusedElement = FocusManager.GetFocusedElement(mainWindow);
            // With no focused element, cut is disabled instead of falling through the type checks.
            if (focusedElement == null)
            {
                return false;
            }

            if (focusedElement is PianorollView)
            {
                return mehvm.HasSelectedNote() || mehvm.HasSelectedBreakPoint();
            }
            else if (focusedElement is ParameterControl)
            {
                // A parameter control in Emotion mode cannot cut even with a selection, matching
                // the copy and paste commands.
                if (mehvm.EditorMode.Mode == EditModeME.Emotion)
                {
                    return false;
                }

                return mehvm.HasSelectedNote() || mehvm.HasSelectedBreakPoint();
            }

            return false;
        }

        private void ExecuteBody(object parameter)
        {
            var mainWindow = Application.Current?.MainWindow as MainWindow;
            if (mainWindow == null)
            {
                return;
            }

            var focusedElement = FocusManager.GetFocusedElement(mainWindow);
            // Logical focus alone is not enough: the piano roll or parameter control must hold
            // keyboard focus.
            if (focusedElement.IsKeyboardFocusWithin)
            {
                if (focusedElement is PianorollView)
                {
                    this.CutMusicalEditorParameter(mainWindow);
                }
                else if (focusedElement is ParameterControl)
                {
                    this.CutMusicalEditorParameter(mainWindow);
                }
            }
        }

        private void CutMusicalEditorParameter(MainWindow mainwin)
        {
            var mehvm = mainwin?.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;
            if (mehvm == null)
            {
                return;
            }

            mehvm.Clipboard.ClearAll();

            // Copy and removal share one transaction, so the cut is a single step whose outcome is
            // the Result value set below.
            using (var transaction = new Utl.Transaction(mehvm.Sequence, true))
            {
                transaction.Result = mehvm.CopySelectedParameter(mehvm.Clipboard);
                // Removal happens only after a successful copy, so a failed copy never deletes
                // data that did not reach the clipboard.
                if (transaction.Result)
                {
                    transaction.Result = mehvm.RemoveSelectedParameter();
                }

                // If the copy or the removal failed, Result is false and the clipboard is emptied
                // so no half-finished cut can be pasted.
                if (!transaction.Result)
                {
                    mehvm.Clipboard.ClearAll();
                }
            }
        }
    }
}
