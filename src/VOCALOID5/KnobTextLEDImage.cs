using System.Windows.Controls;

namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// The needle image of a knob slider's template; the slider shows or hides it.
    /// </summary>
    public class KnobTextLEDImage : Control
    {
    }
}
