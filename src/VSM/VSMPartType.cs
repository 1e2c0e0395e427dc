/*
 * Part kind: Midi at zero and Audio at one, the same order as VSMEffectType.
 */
namespace Ralleria.VOCALOID.VSM
{
    public enum VSMPartType : int
    {
        Midi,
        Audio,
    }
}
