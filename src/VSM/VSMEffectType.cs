/*
 * Midi is zero and Audio one, the reverse of the order in VMMEffectType.
 */
namespace Ralleria.VOCALOID.VSM
{
    public enum VSMEffectType : int
    {
        Midi,
        Audio,
    }
}
