/*
 * None is 0, then four numbered variants per family count on by one: Normal 1–4, Extreme 5–8, Fast
 * 9–12 and Slight 13–16.
 */
namespace Ralleria.VOCALOID.VSM
{
    public enum VSMVibratoType
    {
        None = 0,
        Normal_1,
        Normal_2,
        Normal_3,
        Normal_4,
        Extreme_1,
        Extreme_2,
        Extreme_3,
        Extreme_4,
        Fast_1,
        Fast_2,
        Fast_3,
        Fast_4,
        Slight_1,
        Slight_2,
        Slight_3,
        Slight_4,
    }
}
