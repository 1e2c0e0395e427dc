/*
 * Commit is 1 and Rendering is 2, so the zero default matches no member.
 */
namespace Ralleria.VOCALOID.VOCALOID5
{
    public enum TimingType
    {
        Commit = 1,
        Rendering = 2,
    }
}
