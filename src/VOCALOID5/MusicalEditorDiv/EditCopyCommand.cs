/*
 * Copy command for the musical editor. CanExecuteBody enables it when the piano roll or a
 * parameter control has focus and a note or breakpoint is selected, and not from a parameter
 * control in Emotion mode. ExecuteBody clears the editor's clipboard, asks the view model to copy
 * the selection into it, and clears it again if the copy fails.
 */
using System.Windows;
using System.Windows.Input;


namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    public class EditCopyCommand : DelegateCommand
    {
        public EditCopyCommand()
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
            // Only two focus targets are accepted. Any other focused element, null included, falls
            // through to false.
            if (focusedElement is PianorollView)
            {
                return mehvm.HasSelectedNote() || mehvm.HasSelectedBreakPoint();
            }
            else if (focusedElement is ParameterControl)
            {
                // In Emotion mode, copying is blocked from a parameter control but still allowed
                // from the piano roll.
                if (mehvm.EditorMode.Mode == EditModeME.Emotion)
                {
                    return false;
                }

                return mehvm.HasSelectedNote() || mehvm.HasSelectedBreakPoint();
            }
            else
            {
                return false;
            }
        }

        private void ExecuteBody(object parameter)
        {
            var mainWindow = Application.Current?.MainWindow as MainWindow;
            if (mainWindow == null)
            {
                return;
            }

            var focusedElement = FocusManager.GetFocusedElement(mainWindow);
            // Both accepted focus targets run the same copy. The view model decides what the
            // selection contains.
            if (focusedElement.IsKeyboardFocusWithin)
            {
                if (focusedElement is PianorollView)
                {
                    this.CopyMusicalEditorParameter(mainWindow);
                }
                else if (focusedElement is ParameterControl)
                {
                    this.CopyMusicalEditorParameter(mainWindow);
                }
            }
        }

        private void CopyMusicalEditorParameter(MainWindow mainwin)
        {
            var mehvm = mainwin?.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;
            if (mehvm == null)
            {
                return;
            }

            // Clearing first keeps old clipboard contents from mixing with the new copy.
            mehvm.Clipboard.ClearAll();

            // On failure the clipboard is emptied again, so a partial copy is never left for a
            // later paste.
            if (!mehvm.CopySelectedParameter(mehvm.Clipboard))
            {
                mehvm.Clipboard.ClearAll();
            }
        }
    }
}
