/*
 * Paste command for the musical editor. It is enabled when the piano roll or a parameter control
 * has focus and the main view model's clipboard holds notes or a copied MIDI controller, except
 * from a parameter control in Emotion mode. The paste itself is delegated to the musical editor
 * view model.
 */
using System.Windows;
using System.Windows.Input;



namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    public class EditPasteCommand : DelegateCommand
    {
        public EditPasteCommand()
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

            // Availability is judged from the main view model's clipboard, while copy and cut
            // write through the musical editor view model's Clipboard property.
            var mainvm = Application.Current?.MainWindow?.DataContext as MainViewModel;
            if (mainvm == null)
            {
                return false;
            }

            var focusedElement = FocusManager.GetFocusedElement(mainWindow);
            if (focusedElement is PianorollView)
            {
                // Nothing to paste means zero notes and no copied MIDI controller. Either one
                // alone is enough to enable paste.
                if (0 >= mainvm.Clipboard.NumNote && !mainvm.Clipboard.HasCopyMidiController())
                {
                    return false;
                }
                return true;
            }
            else if (focusedElement is ParameterControl)
            {
                var mehvm = mainWindow?.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;
                if (mehvm == null)
                {
                    return false;
                }

                // A parameter control in Emotion mode never accepts a paste, whatever the
                // clipboard holds.
                if (mehvm.EditorMode.Mode == EditModeME.Emotion)
                {
                    return false;
                }

                if (0 >= mainvm.Clipboard.NumNote && !mainvm.Clipboard.HasCopyMidiController())
                {
                    return false;
                }
                return true;
            }

            return false;
        }

        private void ExecuteBody(object parameter)
        {
            var mainWindow = Application.Current?.MainWindow as MainWindow;
            // Paste is skipped unless the main window's DataContext is a MainViewModel, the same
            // object CanExecuteBody checks.
            if (!(mainWindow?.DataContext is MainViewModel))
            {
                return;
            }

            var focusedElement = FocusManager.GetFocusedElement(mainWindow);
            if (focusedElement.IsKeyboardFocusWithin)
            {
                // Both focus targets paste through the same PasteParameter call. Only the focus
                // check tells them apart.
                if (focusedElement is PianorollView || focusedElement is ParameterControl)
                {
                    var mehvm = mainWindow?.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;
                    mehvm?.PasteParameter();
                }
            }

        }
    }
}
