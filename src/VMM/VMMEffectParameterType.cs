/*
 * Effect parameter value types; Unknown is zero, so Int32 is one, while in VSMEffectValueType Int
 * is zero.
 */
namespace Ralleria.VOCALOID.VMM
{
    public enum VMMEffectParameterType : int
    {
        Unknown,
        Int32,
        Float,
        String,
    }
}
