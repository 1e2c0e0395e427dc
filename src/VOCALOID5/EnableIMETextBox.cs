using System.Windows.Controls;
using System.Windows.Input;

namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// A TextBox that takes IME input (lyrics, names and search words).
    /// </summary>
    public class EnableIMETextBox : TextBox
    {
        public EnableIMETextBox()
        {
            InputMethod.SetIsInputMethodEnabled(this, true);
        }
    }
}
