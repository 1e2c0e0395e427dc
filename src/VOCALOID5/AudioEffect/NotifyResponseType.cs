/*
 * Kinds of notification target: Null at zero, then master or track, MIDI part and audio part.
 */
namespace Ralleria.VOCALOID.VOCALOID5.AudioEffect
{
    public enum NotifyResponseType
    {
        Null = 0,
        MasterOrTrack,
        MidiPart,
        AudioPart,
    }
}
