/*
 * Command that selects all data of the currently shown control parameter type. It is enabled while
 * a parameter control has focus and an active part exists. Running it selects through the view
 * model and refreshes the views.
 */
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    public class SelectAllControlParametersCommand : DelegateCommand
    {
        public SelectAllControlParametersCommand()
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

            // Unlike the general select-all command, this one does not check whether the part
            // holds any data and does not check Emotion mode.
            if (focusedElement is ParameterControl && mehvm.ActivePart != null)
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
            // The parameter control must hold keyboard focus, not only logical focus in the
            // window's focus scope.
            if (focusedElement.IsKeyboardFocusWithin)
            {
                if (focusedElement is ParameterControl)
                {
                    var mehvm = mainWindow.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;
                    // ActivePart is checked again because it may have changed since CanExecuteBody
                    // ran.
                    if (mehvm?.ActivePart != null)
                    {
                        // Only the type currently shown, ControlParameterType, is selected, with
                        // the flag true.
                        mehvm.SelectAllControlParameter(mehvm.ControlParameterType, true);
                        // Views are notified after selection so they redraw the new selection.
                        mehvm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelection);
                    }
                }
            }
        }
    }
}
