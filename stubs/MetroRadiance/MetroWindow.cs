// Small replacement of the MetroRadiance library, written from its callers in the editor: the
// window class MainWindow derives from (MainWindow.xaml's root); no chrome of its own.
using System.Windows;

namespace MetroRadiance.UI.Controls
{
    public class MetroWindow : Window
    {
    }
}
