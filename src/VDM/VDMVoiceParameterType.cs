/*
 * Lists voice parameter kinds; Int, with value zero, is its only member.
 */
namespace Ralleria.VOCALOID.VDM
{
    public enum VDMVoiceParameterType : int
    {
        Int,
    }
}
