namespace Ralleria.VOCALOID.VMM
{
    /// <summary>
    /// Unknown is 2, not 0, so the default value of this type is Midi.
    /// </summary>
    public enum VMMPartType : int
    {
        Midi,
        Audio,
        Unknown,
    }
}
