/*
 * Kinds of view model update, from Null at zero through ClosingSequence at 18. Each is passed with
 * an optional untyped addition, which is null when the caller omits it.
 */
namespace Ralleria.VOCALOID.VOCALOID5
{
    public enum UpdateViewModelKind
    {
        Null,
        Initialize,
        UpdateObserver,
        RendererObserver,
        Sequence,
        Clipboard,
        MasterTempo,
        MasterSignature,
        ActiveTrack,
        ActivePart,
        Selection,
        ControlParameterHeader,
        RepeatMarker,
        TimeSigs,
        MeasureOffset,
        PartName,
        EditedTrackControl,
        ImportedTempoTimeSig,
        ClosingSequence,
    }

    public delegate void UpdateViewModelDelegate(UpdateViewModelKind kind, object addition = null);
}
