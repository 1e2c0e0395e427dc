/*
 * Callback that receives the WIVSMMidiTrack whose recording state changed; only MIDI tracks fit
 * this type.
 */
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MixerDiv
{
    public delegate void TrackRecordingDidChangedEventHandler(
        WIVSMMidiTrack track);
}
