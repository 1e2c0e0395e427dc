using System.Windows;

namespace Ralleria.VOCALOID.VOCALOID5
{
    public class EditorViewModelBase : DependencyObject
    {
    }
}
