using System;
using System.Windows;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// Job menu, Lyric Input Mode: sets the piano roll's lyric input mode to the command
    /// parameter, a LyricInputModeEnum or its name.
    /// </summary>
    public class LyricInputModeCommand : DelegateCommand
    {
        public LyricInputModeCommand()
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
            if (mehvm != null && TryGetMode(parameter, out LyricInputModeEnum mode))
            {
                mehvm.LyricInputMode = mode;
            }
        }

        private static bool TryGetMode(object parameter, out LyricInputModeEnum mode)
        {
            if (parameter is LyricInputModeEnum value)
            {
                mode = value;
                return true;
            }
            return Enum.TryParse(parameter as string, out mode);
        }
    }
}
