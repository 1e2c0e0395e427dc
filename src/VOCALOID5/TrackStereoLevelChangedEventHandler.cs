/*
 * Callback that receives one MixerLevelMeterInfo per WIVSMTrack, keyed by track in a dictionary.
 */
using System.Collections.Generic;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5
{
    public delegate void TrackStereoLevelChangedEventHandler(
        Dictionary<WIVSMTrack, MixerLevelMeterInfo> trackMeterInfos);
}
