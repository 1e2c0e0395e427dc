using System;
using System.Windows;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// A piano roll command whose parameter is a mode of type T or its name.
    /// </summary>
    public abstract class MusicalEditorModeCommand<T> : DelegateCommand where T : struct
    {
        protected MusicalEditorModeCommand()
        {
            Set(parameter => GetViewModel() != null && TryGetMode(parameter, out _), parameter =>
            {
                var mehvm = GetViewModel();
                if (mehvm != null && TryGetMode(parameter, out T mode))
                {
                    Apply(mehvm, mode);
                }
            });
        }

        protected abstract void Apply(MusicalEditorViewModel mehvm, T mode);

        private static MusicalEditorViewModel GetViewModel()
        {
            return (Application.Current?.MainWindow as MainWindow)?.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;
        }

        private static bool TryGetMode(object parameter, out T mode)
        {
            if (parameter is T value)
            {
                mode = value;
                return true;
            }
            return Enum.TryParse(parameter as string, out mode);
        }
    }

    /// <summary>
    /// Piano roll context menu, Arrow / Pencil / Scissors: sets the piano roll's edit tool to the
    /// command parameter, an EditModeME or its name.
    /// </summary>
    public class ChangeEditModeCommand : MusicalEditorModeCommand<EditModeME>
    {
        protected override void Apply(MusicalEditorViewModel mehvm, EditModeME mode)
        {
            mehvm.EditorMode.ClearTemporarySettings();
            mehvm.EditorMode.Mode = mode;
        }
    }
}
