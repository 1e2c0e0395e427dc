using System.Windows.Controls;

namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// The flat-styled ComboBox of the editor panels.
    /// </summary>
    public class FlatComboBox : ComboBox
    {
    }
}
