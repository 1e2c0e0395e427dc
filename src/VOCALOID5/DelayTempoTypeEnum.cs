/*
 * Delay time choices given as note lengths, each with a label from ItemName and a length from
 * Numer on a scale where a whole note is 1920, so a quarter note is 480. Values 0 to 5 are
 * straight notes that halve from 1/1 down to 1/32, values 6 to 11 are triplets and values 12 to 17
 * are dotted lengths, which the T and D suffixes in the labels mark.
 */
namespace Ralleria.VOCALOID.VOCALOID5
{
    public enum DelayTempoTypeEnum : ushort
    {
        [EnumExtension.ItemName("1/1")]
        [EnumExtension.Numer(1920)]
        One = 0,
        [EnumExtension.ItemName("1/2")]
        [EnumExtension.Numer(960)]
        Half = 1,
        [EnumExtension.ItemName("1/4")]
        [EnumExtension.Numer(480)]
        Quarter = 2,
        [EnumExtension.ItemName("1/8")]
        [EnumExtension.Numer(240)]
        Eighth = 3,
        [EnumExtension.ItemName("1/16")]
        [EnumExtension.Numer(120)]
        Sixteenth = 4,
        [EnumExtension.ItemName("1/32")]
        [EnumExtension.Numer(60)]
        ThirtySecond = 5,
        /// <summary>
        /// Triplet lengths are two thirds of the straight length: 1/4T is 480 × 2 / 3 = 320.
        /// </summary>
        [EnumExtension.ItemName("1/1T")]
        [EnumExtension.Numer(1280)]
        One_Triplet = 6,
        [EnumExtension.ItemName("1/2T")]
        [EnumExtension.Numer(640)]
        Half_Triplet = 7,
        [EnumExtension.ItemName("1/4T")]
        [EnumExtension.Numer(320)]
        Quarter_Triplet = 8,
        [EnumExtension.ItemName("1/8T")]
        [EnumExtension.Numer(160)]
        Eighth_Triplet = 9,
        [EnumExtension.ItemName("1/16T")]
        [EnumExtension.Numer(80)]
        Sixteenth_Triplet = 10,
        [EnumExtension.ItemName("1/32T")]
        [EnumExtension.Numer(40)]
        ThirtySecond_Triplet = 11,
        /// <summary>
        /// Futen lengths are one and a half times the straight length: 1/8D is 240 × 3 / 2 = 360.
        /// </summary>
        [EnumExtension.ItemName("1/1D")]
        [EnumExtension.Numer(2880)]
        One_Futen = 12,
        [EnumExtension.ItemName("1/2D")]
        [EnumExtension.Numer(1440)]
        Half_Futen = 13,
        [EnumExtension.ItemName("1/4D")]
        [EnumExtension.Numer(720)]
        Quarter_Futen = 14,
        [EnumExtension.ItemName("1/8D")]
        [EnumExtension.Numer(360)]
        Eighth_Futen = 15,
        [EnumExtension.ItemName("1/16D")]
        [EnumExtension.Numer(180)]
        Sixteenth_Futen = 16,
        [EnumExtension.ItemName("1/32D")]
        [EnumExtension.Numer(90)]
        ThirtySecond_Futen = 17,
    }
}
