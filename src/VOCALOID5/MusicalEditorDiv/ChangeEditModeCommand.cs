using System;
using System.Windows;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// Piano roll context menu, Arrow / Pencil / Scissors: sets the piano roll's edit tool to the
    /// command parameter, an EditModeME or its name.
    /// </summary>
    public class ChangeEditModeCommand : DelegateCommand
    {
        public ChangeEditModeCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        private static MusicalEditorViewModel GetViewModel()
        {
            return (Application.Current?.MainWindow as MainWindow)?.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;
        }

        private bool CanExecuteBody(object parameter)
        {
            return GetViewModel() != null && TryGetMode(parameter, out _);
        }

        private void ExecuteBody(object parameter)
        {
            var mehvm = GetViewModel();
            if (mehvm != null && TryGetMode(parameter, out EditModeME mode))
            {
                mehvm.EditorMode.ClearTemporarySettings();
                mehvm.EditorMode.Mode = mode;
            }
        }

        private static bool TryGetMode(object parameter, out EditModeME mode)
        {
            if (parameter is EditModeME value)
            {
                mode = value;
                return true;
            }
            return Enum.TryParse(parameter as string, out mode);
        }
    }
}
