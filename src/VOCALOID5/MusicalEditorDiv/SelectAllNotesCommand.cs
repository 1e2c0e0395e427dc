/*
 * Command that selects every note in the active part. It is enabled while the piano roll has focus
 * and the part has at least one note. Running it selects through the view model and refreshes the
 * views.
 */
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    public class SelectAllNotesCommand : DelegateCommand
    {
        public SelectAllNotesCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        private bool CanExecuteBody(object parameter)
        {
            var mainWindow = Application.Current?.MainWindow as MainWindow;
            var mehvm = mainWindow?.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;
            if (mehvm == null)
            {
                return false;
            }

            var focusedElement = FocusManager.GetFocusedElement(mainWindow);
            if (focusedElement == null)
            {
                return false;
            }

            // All three must hold: piano roll focus, an active part, and a nonzero note count. An
            // empty part disables the command.
            if (focusedElement is PianorollView && mehvm.ActivePart != null && mehvm.ActivePart.NumNotes != 0)
            {
                return true;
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
            // The piano roll must hold keyboard focus, not only logical focus in the window's
            // focus scope.
            if (focusedElement.IsKeyboardFocusWithin)
            {
                if (focusedElement is PianorollView)
                {
                    var mehvm = mainWindow.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;
                    // ActivePart is checked again at run time because it may have been cleared
                    // since CanExecuteBody ran.
                    if (mehvm?.ActivePart != null)
                    {
                        // SelectAllNotes(true) selects the notes. PhoneticSymbolTextBox calls the
                        // same method with false to clear them.
                        mehvm.SelectAllNotes(true);
                        // The refresh uses the same AllParameterSelection flag as the other
                        // select-all commands.
                        mehvm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelection);
                    }
                }
            }
        }
    }
}
