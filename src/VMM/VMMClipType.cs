/*
 * Marks a clip as System, which is zero and the default, or User.
 */
namespace Ralleria.VOCALOID.VMM
{
    public enum VMMClipType : int
    {
        System,
        User,
    }
}
