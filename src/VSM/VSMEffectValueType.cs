/*
 * Effect value types from Int at zero; VMMEffectParameterType shifts these by one.
 */
namespace Ralleria.VOCALOID.VSM
{
    public enum VSMEffectValueType : int
    {
        Int,
        Float,
        String,
    }
}
