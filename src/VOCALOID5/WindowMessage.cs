/*
 * Enum and argument structs for messages sent to the track editor area, covering what the lower
 * zone shows, the active track, and the song position.
 */
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// Short-backed. Initial is 0 and the next members count up from it, so MIDITrackActive is 1,
    /// AudioTrackActive 2, MediaVisible 3 and MixerVisible 4.
    /// </summary>
    public enum LowerZoneStateType: short
    {
        Indefinite			= -1,
		Initial				= 0,
		MIDITrackActive					,				// MIDIトラックが選択されている
		AudioTrackActive				,				// AudioTrackが選択されている
        MediaVisible                    ,               // メディアが見えている
        MixerVisible                    ,               // ミキサーが見えている
    };

    //------------------------------------
    // TrackEditorDiv

    /// <summary>
    /// TrackEditorDivにアクティブトラックの更新を通知するためのメッセージ
    /// </summary>
    public struct UpdateActiveTrackArgs
    {
        public WIVSMTrack ActiveTrack;
        public bool IsForcedChangeEditor;

        /// <summary>
        /// The editor-change flag defaults to false when it is omitted.
        /// </summary>
        public UpdateActiveTrackArgs(WIVSMTrack activeTrack, bool isForcedChangeEditor = false)
        {
            ActiveTrack = activeTrack;
            IsForcedChangeEditor = isForcedChangeEditor;
        }
    }

    /// <summary>
    /// TrackEditorDivに樂譜の再生位置の更新を通知するためのメッセージ
    /// </summary>
    public struct SongPositionArgs
    {
        public VSMAbsTick Position;

        public bool IsDragging;

        /// <summary>
        /// Toggled by ForcedUpdate, so two messages with the same position and dragging state still
        /// compare unequal under the struct's field-by-field equality.
        /// </summary>
        private bool ForcedUpdateFlag;

        public SongPositionArgs(VSMAbsTick position, bool isDragging)
        {
            Position = position;

            IsDragging = isDragging;

            ForcedUpdateFlag = false;
        }

        public SongPositionArgs ForcedUpdate()
        {
            // Because this is a struct, the flag flips on the variable this is called on, and a
            // copy of that value is returned.
            ForcedUpdateFlag = !ForcedUpdateFlag;

            return this;
        }
    }
}
