namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// TemporaryOff is set while the user edits during playback and returns to On afterwards.
    /// </summary>
    public enum AutoScrollMode
    {
        Off,
        On,
        TemporaryOff,
    }
}
