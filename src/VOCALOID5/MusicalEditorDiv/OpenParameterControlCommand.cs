/*
 * Command that opens the control parameter view through the musical editor view model. Only an
 * execute body is registered, with no availability check of its own.
 */
using System.Windows;


using Properties = Ralleria.VOCALOID.VOCALOID5.Properties;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    public class OpenParameterControlCommand : DelegateCommand
    {
        public OpenParameterControlCommand()
        {
            Set(ExecuteBody);
        }

        private void ExecuteBody(object parameter)
        {
            var mainWindow = Application.Current?.MainWindow as MainWindow;
            var mehvm = mainWindow?.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;
            // Nothing happens when the editor's DataContext is not a MusicalEditorViewModel.
            mehvm?.OpenParameterView();
        }
    }
}
