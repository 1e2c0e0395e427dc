using System.Windows.Controls;

namespace Ralleria.VOCALOID.VOCALOID5.Controls
{
    /// <summary>
    /// A TextBox for numbers; the owner parses the text.
    /// </summary>
    public class NumericTextBox : TextBox
    {
    }
}
