/*
 * Lyric entry either as plain letters, which is zero and the default, or as phonetic symbols.
 */
namespace Ralleria.VOCALOID.VOCALOID5
{
    public enum LyricInputModeEnum : ushort
    {
        Letter = 0,
        PhoneticSymbol,
    }
}
