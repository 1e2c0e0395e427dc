namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// Values are sequential, not bits: Model (3) equals Sequence | ActiveTrack.
    /// </summary>
    public enum UpdateViewTypeFlag : ulong
    {
        Null = 0,
        Sequence = 1,
        ActiveTrack = 2,
        Model = 3,
        ShowMusicalEditor = 4,
        ShowWaveEditor = 5,
        // MainWindow reads under these names what the view models raise under the ones above.
        TrackSelectChange = ActiveTrack,
        MidiPart = ShowMusicalEditor,
        AudioPart = ShowWaveEditor,
        TrackNoneSelectChange = 6,
    }
}
