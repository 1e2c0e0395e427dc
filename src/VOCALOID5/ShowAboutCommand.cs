/*
 * Clears temporary settings when a main view model exists, then shows the about dialog modally. If
 * there is no main window, the dialog still opens with a null owner.
 */
using System.Windows;

namespace Ralleria.VOCALOID.VOCALOID5
{
    public class ShowAboutCommand : DelegateCommand
    {
        public ShowAboutCommand()
        {
            Set(ExecuteBody);
        }

        private void ExecuteBody(object parameter)
        {
            Window mainWindow = Application.Current?.MainWindow;
            
            (mainWindow?.DataContext as MainViewModel)?.ClearTemporarySettings();

            new AboutDlg()
            {
                Owner = mainWindow
            }.ShowDialog();
        }
    }
}
