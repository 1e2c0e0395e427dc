/*
 * Languages zero to four and Unknown at -1, so the zero default is Japanese.
 */
namespace Ralleria.VOCALOID.VSM
{
    public enum VSMLanguageID : int
    {
        Japanese,
        English,
        Korean,
        Spanish,
        Chinese,
        Unknown = -1,
    }
}
