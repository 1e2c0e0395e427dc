using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// One track of the mixdown dialog's list; FullPath is the file it is written to.
    /// </summary>
    public class AudioMixdownTrackInfo
    {
        public AudioMixdownTrackInfo(WIVSMTrack track)
        {
            Track = track;
        }

        public WIVSMTrack Track { get; }

        public bool IsSelected { get; set; } = true;

        public string FullPath { get; set; }
    }
}
