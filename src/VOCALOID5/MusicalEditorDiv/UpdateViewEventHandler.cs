using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// Numbered 0 to 32 in sequence, not as bits, so the ulong base does not make them combinable:
    /// Sequence | ActiveTrack gives ActivePart (3).
    /// </summary>
    public enum UpdateViewTypeFlag : ulong
    {
        Null = 0,
        Sequence = 1,
        ActiveTrack = 2,
        ActivePart = 3,
        HorizontalZoomed = 4,
        VerticalZoomed = 5,
        Model = 6,
        DisplayControlParameter = 7,
        NoteSelection = 8,
        ControlParameterSelection = 9,
        AllParameterSelection = 10,
        LyricInputMode = 11,
        Quantize = 12,
        AttackReleaseEffectManager = 13,
        EmotionMode = 14,
        TrackColor = 15,
        RepeatMarker = 16,
        Singer = 17,
        Style = 18,
        MidiEffect = 19,
        PhoneticSymbolProtect = 20,
        OpenParameterView = 21,
        TimeSigSectionInfos = 22,
        TempoSectionInfos = 23,
        Note = 24,
        NoteVelocity = 25,
        NoteExpression = 26,
        ControlParameter = 27,
        AttackReleaseEffect = 28,
        MeasureOffset = 29,
        PartName = 30,
        PartSelection = 31,
        KeyboardHighlight = 32
    }

    /// <summary>
    /// observer and addition default to null, so handlers must cope with notifications that carry
    /// neither.
    /// </summary>
    public delegate void UpdateViewEventHandler(
        object sender,
        UpdateViewTypeFlag typeFlags,
        UpdateObserverNotifyEventArgs observer = null,
        object addition = null);
}
