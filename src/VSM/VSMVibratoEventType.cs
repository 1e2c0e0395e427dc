/*
 * Two vibrato event kinds: Depth is 0 and Rate is 1.
 */
namespace Ralleria.VOCALOID.VSM
{
    public enum VSMVibratoEventType
    {
        Depth = 0,
        Rate,
    }
}
