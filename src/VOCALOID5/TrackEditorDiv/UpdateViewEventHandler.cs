/*
 * Track editor view update kinds, with explicit values from Null at 0 to TimeSigBeginEdit at 31,
 * followed by extra names. The values are ordinals, not bits: Sequence | HorizontalZoomed gives 3,
 * which is VerticalZoomed, so kinds must be passed one at a time. The handler's observer and
 * addition arguments default to null.
 */
using Ralleria.VOCALOID.VSM;
namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    public enum UpdateViewTypeFlag : ulong{
        Null                =   0,
        Sequence            =   1,
        HorizontalZoomed    =   2,
        VerticalZoomed      =   3,
        ActivePart          =   4,
        MeasureOffset       =   5,
        RepeatMarker        =   6,
        TimeSigSectionInfos =   7,
        TempoSectionInfos   =   8,
        TimeSigTrackHeight  =   9,
        TempoTrackHeight    =   10,
        MasterTrackHeight   =   11,
        LaneFold            =   12,
        TrackLaneHeight     =   13,
        VolumeLaneHeight    =   14,
        PanpotLaneHeight    =   15,
        Model               =   16,
        PartName            =   17,
        AllParameterSelection = 18,  // オールパラメータ編集のUpdate
        TimeSigSelection    =   19,
        TempoSelection      =   20,
        MasterVolumeSelection   =   21,
        TrackSelection      =   22,
        PartSelection       =   23,
        TrackVolumeSelection  = 24,  // トラックボリュームのUpdate
        PanpotSelection       = 25,  // パンポットのUpdate
        RecordingStart      =   26,
        Recording           =   27,
        RecordingEnd        =   28,
        TrackRecordingState =   29,
        SongPositon         =   30,
        TimeSigBeginEdit    =   31,
        /// <summary>
        /// From here each name either aliases an earlier value, as EndRecording does with
        /// RecordingEnd at 28, or takes a new number; 32, 35 to 37, 39, 44 to 48 and 50 to 51 stay
        /// unused.
        /// </summary>
        EndRecording = RecordingEnd,
        Init = 33,
        LocalTempoMode = 34,
        NowRecording = Recording,
        ObjectUpdate = Model,
        PanpotHeight = PanpotLaneHeight,
        PlaybackPointerMove = 38,
        SelectTrack = TrackSelection,
        TempoTrackUpdate = 40,
        TimeSigInserted = 41,
        TimeSigRemoved = 42,
        TimeSigUpdated = 43,
        /// <summary>
        /// TrackExpand and TrackFold both equal LaneFold at 12, and ObjectUpdate and UpdateObserver
        /// both equal Model at 16, so handlers see one value for each pair.
        /// </summary>
        TrackExpand = LaneFold,
        TrackFold = LaneFold,
        TrackHeight = TrackLaneHeight,
        TrackRecording = TrackRecordingState,
        UpdateObserver = Model,
        VerticalZoom = 49,
        ViewRedraw = HorizontalZoomed,
        VolumeHeight = VolumeLaneHeight,
        WidthDraw = 52,
        WidthFull = 53,
        WidthRedraw = 54,
        nothing = 55,
        None = Null
    }

    public delegate void UpdateViewEventHandler(
        object sender,
        UpdateViewTypeFlag typeFlags,
        UpdateObserverNotifyEventArgs observer = null,
        object addition = null);
}
