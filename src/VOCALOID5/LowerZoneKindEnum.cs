/*
 * Lower zone tabs, numbered explicitly from None at zero to Mixer at 4 and stored as short.
 */
namespace Ralleria.VOCALOID.VOCALOID5
{
    //=====================================================
    // 表示タブの種類
    //=====================================================
    public enum LowerZoneKindEnum : short
    {
        None = 0,
        Musical = 1,
        Wave = 2,
        Media = 3,
        Mixer = 4,
    }
}
