namespace Ralleria.VOCALOID.VMM
{
    /// <summary>
    /// Values run from 0 (Dynamics) to 10 (Character) in declaration order; inserting a member
    /// shifts all later ones.
    /// </summary>
    public enum VMMMidiControllerType : int
    {
        Dynamics,
        PitchBendSens,
        PitchBend,
        Breathiness,
        Brightness,
        Clearness,
        Portamento,
        Growl,
        Exciter,
        Air,
        Character,
    }
}
