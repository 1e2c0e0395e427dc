/*
 * Callback that receives the WIVSMTrack selected for audio effects.
 */
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MixerDiv
{
    public delegate void AudioEffectTrackSelectedEventHandler(WIVSMTrack track);
}
