/*
 * Command that moves lyrics right among notes. It uses the same focus and HasStraightSelectedNote
 * checks as the left move and calls LyricMoveRight on the musical editor view model.
 */
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    public class LyricMoveRightCommand : DelegateCommand
    {
        public LyricMoveRightCommand()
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

            // Both conditions are needed: piano roll focus and a passing HasStraightSelectedNote
            // check, the same test the left move uses.
            if (focusedElement is PianorollView && mehvm.HasStraightSelectedNote())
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
            // Requiring keyboard focus within the piano roll keeps the command from running when
            // focus is held only logically.
            if (focusedElement.IsKeyboardFocusWithin)
            {
                if (focusedElement is PianorollView)
                {
                    var mehvm = mainWindow.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;
                    // The lyric move itself lives in the view model. This command only checks
                    // focus before handing it over.
                    mehvm?.LyricMoveRight();
                }
            }
        }
    }
}
