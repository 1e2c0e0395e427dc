/*
 * Command that closes the control parameter area under the piano roll. It hides the splitter,
 * shrinks the area to its minimum height, resets the saved settings, and re-enables the
 * add-parameter button so the area can be opened again.
 */
using System.Windows;


using Properties = Ralleria.VOCALOID.VOCALOID5.Properties;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    public class CloseParameterControlCommand : DelegateCommand
    {
        public CloseParameterControlCommand()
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

            // The splitter's visibility serves as the open/closed flag: the command is enabled
            // only while it is Visible.
            return mainWindow.xMusicalEditorDiv.xSplitter.Visibility == Visibility.Visible;
        }

        private void ExecuteBody(object parameter)
        {
            var mainWindow = Application.Current?.MainWindow as MainWindow;
            var mehvm = mainWindow?.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;
            if (mehvm == null)
            {
                return;
            }

            mainWindow.xMusicalEditorDiv.xSplitter.Visibility = Visibility.Hidden;
            mehvm.ControlParameterAreaHeight = MusicalEditorViewModel.MinControlParameterAreaHeight;

            // Saved settings go back to hidden, parameter type 0 and height 200, so the next
            // session starts with the area closed.
            Properties.Settings.Default.Musical_ControlParameter_Show = false;
            Properties.Settings.Default.Musical_ControlParameter_Type = 0;
            Properties.Settings.Default.Musical_ControlParameter_Height = 200d;

            // The add button is turned back on here because it is the way to reopen the closed
            // area.
            mainWindow.xMusicalEditorDiv.xParameterHeaderView.xAddParameterButton.IsEnabled = true;
        }
    }
}
