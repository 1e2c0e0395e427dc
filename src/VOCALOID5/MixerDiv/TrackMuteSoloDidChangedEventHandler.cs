/*
 * Callback that receives the WIVSMTrack whose mute or solo state changed.
 */
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MixerDiv
{
    public delegate void TrackMuteSoloDidChangedEventHandler(
        WIVSMTrack track);
}
