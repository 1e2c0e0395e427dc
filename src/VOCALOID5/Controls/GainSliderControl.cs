using System.Windows.Controls;

namespace Ralleria.VOCALOID.VOCALOID5.Controls
{
    /// <summary>
    /// The gain slider of the gain effect panel.
    /// </summary>
    public class GainSliderControl : Slider
    {
    }
}
