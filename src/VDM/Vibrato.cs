/*
 * Declares vibrato template choices, with None = 0 and four numbered variants per style, and the
 * two vibrato event kinds, Depth and Rate.
 */
namespace Ralleria.VOCALOID.VDM
{
    public enum VDMVibratoTemplateType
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

    public enum VDMVibratoEventType
    {
        Depth,
        Rate,
    }
}
