/*
 * Languages in the same order and with the same values as VSMLanguageID, zero to four.
 */
namespace Ralleria.VOCALOID.VSM
{
    public enum VSMDefaultLyricParameterType : int
    {
        Japanese,
        English,
        Korean,
        Spanish,
        Chinese,
    }
}
