/*
 * Breath frequency modes: Often at zero, then Sometimes, then Rarely.
 */
namespace Ralleria.VOCALOID.VSM
{
    public enum VSMBreathModeType : int
    {
        Often,
        Sometimes,
        Rarely,
    }
}
