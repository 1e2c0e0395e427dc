using System.Windows.Controls;

namespace Ralleria.VOCALOID.VOCALOID5.Controls
{
    /// <summary>
    /// The mixer volume fader. Its value is the fader position from 0 (bottom) to 1 (top); see
    /// Common.CalcDB and Common.CalcVolume.
    /// </summary>
    public class DecibelVolumeSlider : Slider
    {
        public DecibelVolumeSlider()
        {
            Minimum = 0.0;
            Maximum = 1.0;
        }
    }
}
