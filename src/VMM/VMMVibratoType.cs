/*
 * Vibrato presets: None is zero, then four numbered variants each of Normal, Extreme, Fast and
 * Slight, giving values 1 to 16.
 */
namespace Ralleria.VOCALOID.VMM
{
    public enum VMMVibratoType : int
    {
        None,
        Normal1,
        Normal2,
        Normal3,
        Normal4,
        Extreme1,
        Extreme2,
        Extreme3,
        Extreme4,
        Fast1,
        Fast2,
        Fast3,
        Fast4,
        Slight1,
        Slight2,
        Slight3,
        Slight4,
    }
}
