using System.Windows;

namespace Ralleria.VOCALOID.VOCALOID5.Controls
{
    /// <summary>
    /// Base window of the editor's dialogs.
    /// </summary>
    public class DialogBase : Window
    {
    }
}
