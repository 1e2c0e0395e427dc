using System.Windows.Controls;

namespace Ralleria.VOCALOID.VOCALOID5
{
    public class ScrollViewerBase : ScrollViewer
    {
    }
}
