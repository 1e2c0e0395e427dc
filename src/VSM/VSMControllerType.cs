/*
 * Controller kinds numbered 0 to 13, with Unknown set to -1; a zeroed value therefore reads as
 * DynamicsHmm, not Unknown.
 */
namespace Ralleria.VOCALOID.VSM
{
    public enum VSMControllerType : int
    {
        DynamicsHmm,
        Dynamics,
        PitchBendSens,
        PitchBendHmm,
        PitchBend,
        WeightHmm,
        Breathiness,
        Brightness,    // パラメータ文字列: BRI
        Clearness,     // パラメータ文字列: CLE
        Portamento,
        Growl,
        Exciter,
        Air,
        Character,
        Unknown = -1,
    }
}
