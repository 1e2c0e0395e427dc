/*
 * Midi is 0 and Audio is 1, so default(VSMTrackType) is Midi.
 */
namespace Ralleria.VOCALOID.VSM
{
    public enum VSMTrackType
    {
        Midi = 0,
        Audio = 1,
    }
}
