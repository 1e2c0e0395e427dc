/*
 * Command that toggles phonetic symbol protection on selected notes. It is enabled only while the
 * piano roll holds focus and at least one note is selected, and it hands the work to the musical
 * editor view model's ChangePhoneticSymbolProtect.
 */
using System.Windows;
using System.Windows.Input;


namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    public class ChangePhoneticSymbolProtectCommand : DelegateCommand
    {
        public ChangePhoneticSymbolProtectCommand()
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

            // Focus is read from the main window's focus scope, so another focused control in the
            // window, such as a parameter control, disables the command.
            if (FocusManager.GetFocusedElement(mainWindow) is PianorollView && mehvm.HasSelectedNote())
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
            // Logical focus can stay on the piano roll while keyboard focus is elsewhere, so
            // IsKeyboardFocusWithin additionally requires real keyboard focus inside it.
            if (focusedElement.IsKeyboardFocusWithin && focusedElement is PianorollView)
            {
                var mehvm = mainWindow.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;
                mehvm?.ChangePhoneticSymbolProtect();
            }
        }
    }
}
