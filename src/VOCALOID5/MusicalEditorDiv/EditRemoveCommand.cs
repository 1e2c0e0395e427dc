/*
 * Delete command for the musical editor. It is disabled in Emotion mode and enabled when a note,
 * bar parameter or breakpoint is selected. Removal runs inside a Transaction on the sequence.
 */
using System.Windows;


using Utl = Ralleria.VOCALOID.VOCALOID5;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    public class EditRemoveCommand : DelegateCommand
    {
        public EditRemoveCommand()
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

            if (mehvm.EditorMode.Mode == EditModeME.Emotion)
            {
                return false;
            }

            // Unlike copy and cut, there is no focus check, and selected bar parameters also
            // count.
            if (mehvm.HasSelectedNote() || mehvm.HasSelectedBarParameter() || mehvm.HasSelectedBreakPoint())
            {
                return true;
            }
            return false;
        }

        private void ExecuteBody(object parameter)
        {
            var mainWindow = Application.Current?.MainWindow as MainWindow;
            var mehvm = mainWindow?.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;
            if (mehvm?.Sequence == null)
            {
                return;
            }

            // Result records RemoveSelectedParameter's outcome on the transaction that the using
            // block disposes.
            using (var transaction = new Utl.Transaction(mehvm.Sequence, true))
            {
                transaction.Result = mehvm.RemoveSelectedParameter();
            }
        }
    }
}
