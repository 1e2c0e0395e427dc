/*
 * Clears the main view model's temporary settings when a main view model exists, then passes the
 * tutorial URL from the resources to Process.Start.
 */
using System.Diagnostics;
using System.Windows;
using Ralleria.VOCALOID.VOCALOID5.Properties;

namespace Ralleria.VOCALOID.VOCALOID5
{
    public class OpenTutorialCommand : DelegateCommand
    {
        public OpenTutorialCommand()
        {
            Set(ExecuteBody);
        }

        private void ExecuteBody(object parameter)
        {
            (Application.Current?.MainWindow?.DataContext as MainViewModel)?.ClearTemporarySettings();

            Process.Start(Resources.String_OpenTutorialURL);
        }
    }
}
