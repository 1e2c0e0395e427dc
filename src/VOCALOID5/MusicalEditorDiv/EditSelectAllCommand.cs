/*
 * Select-all command for the musical editor. It is enabled when the active part has notes or,
 * outside Emotion mode, any controller data. Running it selects everything through the view model
 * and refreshes the views.
 */
using System;
using System.Windows;

using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    public class EditSelectAllCommand : DelegateCommand
    {
        public EditSelectAllCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        private bool CanExecuteBody(object parameter)
        {
            var mainWindow = Application.Current?.MainWindow as MainWindow;
            var mehvm = mainWindow?.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;
            if (mehvm?.ActivePart == null)
            {
                return false;
            }

            // Notes alone are enough to enable the command, even in Emotion mode.
            if (mehvm.ActivePart.NumNotes != 0)
            {
                return true;
            }
            
            // With no notes, Emotion mode disables the command before any controller is counted.
            if (mehvm.EditorMode.Mode == EditModeME.Emotion)
            {
                return false;
            }

            // Every VSMControllerType value is checked, and the first type with a nonzero count
            // enables the command. If all counts are zero, it stays disabled.
            foreach (VSMControllerType det in Enum.GetValues(typeof(VSMControllerType)))
            {
                if (mehvm.ActivePart.GetNumController(det) != 0)
                {
                    return true;
                }
            }
            return false;
        }

        private void ExecuteBody(object parameter)
        {
            var mainWindow = Application.Current?.MainWindow as MainWindow;
            var mehvm = mainWindow?.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;
            if (mehvm?.ActivePart == null)
            {
                return;
            }

            // Selection changes first and the views are then told, with the AllParameterSelection
            // flag, to redraw the new selection.
            mehvm.SelectAll();
            mehvm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelection);
        }
    }
}
