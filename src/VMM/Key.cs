/*
 * Musical keys numbered from None at zero: 15 major entries, with enharmonic spellings such as
 * MajorCSharp and MajorDFlat both present, then 15 minor entries, so MinorC is 16 and MinorB is
 * 30.
 */
namespace Ralleria.VOCALOID.VMM
{
    public enum Key : int
    {
        None,
        MajorCFlat,
        MajorC,
        MajorCSharp,
        MajorDFlat,
        MajorD,
        MajorEFlat,
        MajorE,
        MajorF,
        MajorFSharp,
        MajorGFlat,
        MajorG,
        MajorAFlat,
        MajorA,
        MajorBFlat,
        MajorB,
        MinorC,
        MinorCSharp,
        MinorD,
        MinorDSharp,
        MinorEFlat,
        MinorE,
        MinorF,
        MinorFSharp,
        MinorG,
        MinorGSharp,
        MinorAFlat,
        MinorA,
        MinorASharp,
        MinorBFlat,
        MinorB,
    }
}
