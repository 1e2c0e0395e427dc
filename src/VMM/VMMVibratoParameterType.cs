/*
 * Selects a vibrato parameter: Depth is zero and Rate is one.
 */
namespace Ralleria.VOCALOID.VMM
{
    public enum VMMVibratoParameterType : int
    {
        Depth,
        Rate,
    }
}
