/*
 * Quantize grid choices. Through EnumExtension attributes each carries a label, a numerator of 1
 * and a denominator, so the pair reads as the fraction in the label: Eighth is 1 over 8. Values 0
 * to 6 are straight notes from 1/1 to 1/64, values 7 to 12 are triplets from 1/2T to 1/64T, and
 * Off comes last at 13.
 */
namespace Ralleria.VOCALOID.VOCALOID5
{
    public enum QuantizeTypeEnum : ushort
    {
        [EnumExtension.ItemName("1/1")]
        [EnumExtension.Numer(1)]
        [EnumExtension.Denom(1)]
        One = 0,
        [EnumExtension.ItemName("1/2")]
        [EnumExtension.Numer(1)]
        [EnumExtension.Denom(2)]
        Half = 1,
        [EnumExtension.ItemName("1/4")]
        [EnumExtension.Numer(1)]
        [EnumExtension.Denom(4)]
        Quarter = 2,
        [EnumExtension.ItemName("1/8")]
        [EnumExtension.Numer(1)]
        [EnumExtension.Denom(8)]
        Eighth = 3,
        [EnumExtension.ItemName("1/16")]
        [EnumExtension.Numer(1)]
        [EnumExtension.Denom(16)]
        Sixteenth = 4,
        [EnumExtension.ItemName("1/32")]
        [EnumExtension.Numer(1)]
        [EnumExtension.Denom(32)]
        ThirtySecond = 5,
        [EnumExtension.ItemName("1/64")]
        [EnumExtension.Numer(1)]
        [EnumExtension.Denom(64)]
        SixtyFourth = 6,
        /// <summary>
        /// Triplet denominators are one and a half times the straight one: 1/4T uses 4 × 3 / 2 = 6,
        /// so three of these fill the span of two quarter notes.
        /// </summary>
        [EnumExtension.ItemName("1/2T")]
        [EnumExtension.Numer(1)]
        [EnumExtension.Denom(3)]
        Half_Triplet = 7,
        [EnumExtension.ItemName("1/4T")]
        [EnumExtension.Numer(1)]
        [EnumExtension.Denom(6)]
        Quarter_Triplet = 8,
        [EnumExtension.ItemName("1/8T")]
        [EnumExtension.Numer(1)]
        [EnumExtension.Denom(12)]
        Eighth_Triplet = 9,
        [EnumExtension.ItemName("1/16T")]
        [EnumExtension.Numer(1)]
        [EnumExtension.Denom(24)]
        Sixteenth_Triplet = 10,
        [EnumExtension.ItemName("1/32T")]
        [EnumExtension.Numer(1)]
        [EnumExtension.Denom(48)]
        ThirtySecond_Triplet = 11,
        [EnumExtension.ItemName("1/64T")]
        [EnumExtension.Numer(1)]
        [EnumExtension.Denom(96)]
        SixtyFourth_Triplet = 12,
        /// <summary>
        /// Off sets the denominator to double.MaxValue, so 1 divided by it is effectively zero
        /// rather than a usable grid size.
        /// </summary>
        [EnumExtension.ItemName("OFF")]
        [EnumExtension.Numer(1)]
        [EnumExtension.Denom(double.MaxValue)]
        Off = 13,
    }
}
