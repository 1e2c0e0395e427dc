/*
 * Five MIDI effect kinds, from SingingSkill at zero to Breath at four.
 */
namespace Ralleria.VOCALOID.VSM
{
    public enum VSMMidiEffectType : int
    {
        SingingSkill,
        VoiceColor,
        RobotVoice,
        DefaultLyric,
        Breath,
    }
}
