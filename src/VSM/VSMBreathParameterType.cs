/*
 * Breath parameter selectors Mode, Exhalation and Type, numbered from zero.
 */
namespace Ralleria.VOCALOID.VSM
{
    public enum VSMBreathParameterType : int
    {
        Mode,
        Exhalation,
        Type,
    }
}
