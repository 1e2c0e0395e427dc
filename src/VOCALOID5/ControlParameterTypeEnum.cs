/*
 * Lists the thirteen control parameters, each with a readable label attached through
 * EnumExtension.ItemName. Values run from Velocity at zero to PortamentoTiming at 12 and are
 * stored as ushort. The label lives in the attribute rather than in the member name, so PitchBend
 * carries "Pitch Bend", and renaming a member leaves its label as it was.
 */
namespace Ralleria.VOCALOID.VOCALOID5
{
    public enum ControlParameterTypeEnum : ushort
    {
        [EnumExtension.ItemName("Velocity")]
        Velocity = 0,
        [EnumExtension.ItemName("Dynamics")]
        Dynamics,
        [EnumExtension.ItemName("Pitch Bend")]
        PitchBend,
        [EnumExtension.ItemName("Pitch Bend Sensitivity")]
        PitchBendSensitivity,
        [EnumExtension.ItemName("Exciter")]
        Exciter,
        [EnumExtension.ItemName("Growl")]
        Growl,
        [EnumExtension.ItemName("Breathiness")]
        Breathiness,
        [EnumExtension.ItemName("Air")]
        Air,
        [EnumExtension.ItemName("Mouth")]
        Mouth,
        [EnumExtension.ItemName("Character")]
        Character,
        [EnumExtension.ItemName("Brightness")]
        Brightness,
        [EnumExtension.ItemName("Clearness")]
        Clearness,
        [EnumExtension.ItemName("Portamento Timing")]
        PortamentoTiming,
    }
}
