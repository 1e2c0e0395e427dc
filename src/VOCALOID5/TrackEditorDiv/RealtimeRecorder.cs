/*
 * Collects the notes played during playback. RealtimeRecorder holds one RecTrackInfo per recording
 * MIDI track, and each note passed to AddNote is appended to the current part of every such track.
 * Its tick comes from a delegate supplied by the owner and is read through CurrentTick. A
 * MIDIInputRecorder is created for it in the constructor and released in Dispose. Every access to
 * the track list inside the class goes through one lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    /// <summary>
    /// 録音中のトラックごとの記録
    /// </summary>
    public class RecTrackInfo
    {
        /// <summary>
        /// 記録中のパート（開始位置・長さ・ノート）
        /// </summary>
        public class PartInfo
        {
            /// <summary>
            /// Start tick of the part; duration stays 0 until the view model sets it when recording
            /// ends.
            /// </summary>
            public int tick;
            public int duration;
            public List<RecNoteInfo> newNotes = new List<RecNoteInfo>();

            public PartInfo(int tick)
            {
                this.tick = tick;
            }
        }

        public WIVSMMidiTrack track;
        public PartInfo recordingPart;
        /// <summary>
        /// Finished parts waiting to be written; the view model appends recordingPart here when
        /// recording stops.
        /// </summary>
        public List<PartInfo> newParts = new List<PartInfo>();

        public RecTrackInfo(WIVSMMidiTrack track, int tick)
        {
            this.track = track;
            recordingPart = new PartInfo(tick);
        }
    }

    /// <summary>
    /// MIDI キーボードからの録音。入力されたノートを録音中の各トラックのパートに記録する
    /// </summary>
    public class RealtimeRecorder : INoteRecorder, IDisposable
    {
        /// <summary>
        /// Guards TrackInfos across BeginTrackRecording, Find and AddNote.
        /// </summary>
        private readonly object _lock = new object();
        private readonly Func<int> _currentTick;
        private MIDIInputRecorder _midiInputRecorder;

        public List<RecTrackInfo> TrackInfos { get; } = new List<RecTrackInfo>();

        /// <summary>
        /// 録音開始位置
        /// </summary>
        public int BeginTick { get; set; }

        public RealtimeRecorder(int beginTick, Func<int> currentTick)
        {
            BeginTick = beginTick;
            _currentTick = currentTick;
            _midiInputRecorder = new MIDIInputRecorder(this) { IsRecordingReferencedByAnotherThread = true };
        }

        public RecTrackInfo BeginTrackRecording(WIVSMMidiTrack track, int tick)
        {
            lock (_lock)
            {
                var info = new RecTrackInfo(track, tick);
                TrackInfos.Add(info);
                return info;
            }
        }

        public RecTrackInfo Find(WIVSMTrack track)
        {
            lock (_lock)
            {
                // Returns null when the track is not being recorded.
                return TrackInfos.FirstOrDefault(info => info.track.Equals(track));
            }
        }

        public void AddNote(RecNoteInfo note)
        {
            lock (_lock)
            {
                foreach (var info in TrackInfos)
                {
                    // The same note object goes to every recording track, so two armed tracks both
                    // receive it.
                    info.recordingPart?.newNotes.Add(note);
                }
            }
        }

        public int CurrentTick()
        {
            return _currentTick();
        }

        public void Dispose()
        {
            // A second Dispose call returns here at once.
            if (_midiInputRecorder == null) return;
            // The flag is cleared before disposing, reversing what the constructor set.
            _midiInputRecorder.IsRecordingReferencedByAnotherThread = false;
            _midiInputRecorder.Dispose();
            _midiInputRecorder = null;
        }
    }
}
