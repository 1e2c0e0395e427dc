using System.Windows.Controls;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// The level meter of a track header; it is given its track directly.
    /// </summary>
    public class StereoLevelMeter : Control
    {
        public WIVSMTrack Track { get; set; }
    }
}
