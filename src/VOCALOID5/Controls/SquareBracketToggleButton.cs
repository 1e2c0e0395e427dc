using System.Windows.Controls.Primitives;

namespace Ralleria.VOCALOID.VOCALOID5.Controls
{
    /// <summary>
    /// The bracketed toggle button of the tag headers.
    /// </summary>
    public class SquareBracketToggleButton : ToggleButton
    {
    }
}
