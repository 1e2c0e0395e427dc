/*
 * Opens a recent document whose path is the command parameter. It first clears temporary settings
 * and offers to save the current document. If that save dialog returns false, as on cancel,
 * nothing is loaded.
 */
using System.Windows;

namespace Ralleria.VOCALOID.VOCALOID5
{
    public class FileOpenRecentCommand : DelegateCommand
    {
        public FileOpenRecentCommand()
        {
            Set(ExecuteBody);
        }

        private void ExecuteBody(object parameter)
        {
            (Application.Current?.MainWindow?.DataContext as MainViewModel)?.ClearTemporarySettings();

            if (!DocumentController.SaveDocumentWithDialog(DocumentController.DialogOption.Confirmation | DocumentController.DialogOption.Cancel))
            {
                return;
            }

            // A parameter that is not a string reaches LoadDocument as null through the as cast.
            DocumentController.LoadDocument(parameter as string, false);
        }
    }
}
