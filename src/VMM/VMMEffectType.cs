/*
 * Audio is zero and Midi one, the reverse of the order in VSMEffectType.
 */
namespace Ralleria.VOCALOID.VMM
{
    public enum VMMEffectType : int
    {
        Audio,
        Midi,
    }
}
