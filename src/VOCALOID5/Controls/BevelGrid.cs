using System.Windows.Controls;

namespace Ralleria.VOCALOID.VOCALOID5.Controls
{
    /// <summary>
    /// The bevelled panel grid of the editor divisions.
    /// </summary>
    public class BevelGrid : Grid
    {
    }
}
