using System.Windows;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    public class EditorModeME : DependencyObject
    {
    }
}
