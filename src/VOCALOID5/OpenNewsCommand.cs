/*
 * Shows the news window as a modal dialog owned by the application's main window.
 */
using System.Windows;

namespace Ralleria.VOCALOID.VOCALOID5
{
    public class OpenNewsCommand : DelegateCommand
    {
        public OpenNewsCommand()
        {
            Set(ExecuteBody);
        }

        private void ExecuteBody(object parameter)
        {
            new NewsWindow()
            {
                Owner = Application.Current.MainWindow
            }.ShowDialog();
        }
    }
}
