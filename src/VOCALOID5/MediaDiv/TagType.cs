/*
 * Media tag categories, numbered explicitly from kSingerGroup at zero to kGenre at 3.
 */
namespace Ralleria.VOCALOID.VOCALOID5.MediaDiv
{
    public enum TagType
    {
        kSingerGroup = 0,
        //歌声
        kLanguage = 1,
        //言語
        kType = 2,
        //歌声種別
        kGenre = 3,
    }
}
