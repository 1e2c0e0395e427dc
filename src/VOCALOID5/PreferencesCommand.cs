/*
 * Opens the preferences dialog modally, owned by the main window and sharing its MainViewModel as
 * data context. Temporary settings are cleared first, and nothing happens when the window has no
 * such view model.
 */
using System.Windows;

namespace Ralleria.VOCALOID.VOCALOID5
{
    public class PreferencesCommand : DelegateCommand
    {
        public PreferencesCommand()
        {
            Set(ExecuteBody);
        }

        private void ExecuteBody(object parameter)
        {
            Window mainWindow = Application.Current?.MainWindow;
            if (!(mainWindow?.DataContext is MainViewModel viewModel))
            {
                return;
            }
            viewModel.ClearTemporarySettings();

            new PreferencesDlg()
            {
                Owner = mainWindow,
                DataContext = viewModel
            }.ShowDialog();
        }
    }
}
