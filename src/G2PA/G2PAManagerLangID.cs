/*
 * Declares six language identifiers with implicit values from JPN = 0 to NUL = 5.
 */
namespace Ralleria.VOCALOID.G2PA
{
    public enum G2PAManagerLangID
    {
        JPN, ENG, KOR, ESP, CHS, NUL,
    };
}
