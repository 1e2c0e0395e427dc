/*
 * Computes master-volume, track-volume and panpot automation values at a tick by linear
 * interpolation between breakpoints. Each sequence or track gets a cached cursor, keyed by its
 * native pointer and created on first query. When queries move forward in time, the cursor only
 * steps ahead. When a query goes back in time, the cursor is reset and a binary search finds the
 * starting breakpoint. Breakpoint counts and defaults are captured when a cursor is built, so the
 * Clear methods must be called after the automation changes.
 */
using System;
using System.Collections.Generic;

using VP = Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5
{
    public class AutomationCalculator
    {
        /// <summary>
        /// One TrackData per native sequence or track pointer; sequences and tracks share this
        /// dictionary.
        /// </summary>
        private Dictionary<IntPtr, TrackData> _dic = new Dictionary<IntPtr, TrackData>();

        /// <summary>
        /// Fetches the breakpoint at an index; bound to GetMasterVolume, GetVolume or GetPanpot of
        /// the queried object.
        /// </summary>
        private delegate VP.WIVSMBreakPoint GetBreakPoint(UInt64 index);
        /// <summary>
        /// Holds the volume cursor and, for tracks only, the panpot cursor. Exactly one of
        /// _sequence or _track is set, which tells ClearVolume which source to rebuild from.
        /// </summary>
        private class TrackData
        {
            private VP.WIVSMSequence _sequence { get; set; }
            private VP.WIVSMTrack _track { get; set; }
            public AutomationData _volume;
            public AutomationData _panpot;

            /// <summary>
            /// A sequence only has master volume, so _panpot stays null.
            /// </summary>
            public TrackData(VP.WIVSMSequence sequence) {
                _sequence = sequence; _track = null;
                _volume = new AutomationData(_sequence.NumMasterVolumes, _sequence.GetDefaultVolumeValue());
                _panpot = null;
            }

            public TrackData(VP.WIVSMTrack track) {
                _sequence = null; _track = track;
                _volume = new AutomationData(_track.NumVolumes, _track.GetDefaultVolumeValue());
                _panpot = new AutomationData(_track.NumPanpots, _track.GetDefaultPanpotValue());
            }

            /// <summary>
            /// Rebuilds the cursor with the current breakpoint count and default, which drops all
            /// cached position state.
            /// </summary>
            public void ClearVolume() {
                if (_sequence != null) {
                    _volume = new AutomationData(_sequence.NumMasterVolumes, _sequence.GetDefaultVolumeValue());
                }
                else {
                    _volume = new AutomationData(_track.NumVolumes, _track.GetDefaultVolumeValue());
                }
            }

            /// <summary>
            /// Throws for a sequence entry, which has no panpot.
            /// </summary>
            public void ClearPanpot() {
                if (_sequence != null) {
                    throw (new ApplicationException("想定外の動作"));
                }
                else {
                    _panpot = new AutomationData(_track.NumPanpots, _track.GetDefaultPanpotValue());
                }
            }

            /// <summary>
            /// Cursor over one automation lane. It remembers the last tick and value, the index of
            /// the breakpoint at or before that tick, and the next breakpoint.
            /// </summary>
            public class AutomationData
            {
                /// <summary>
                /// Null means no query has been made yet, or the cursor was reset by a backward
                /// query.
                /// </summary>
                private VP.VSMAbsTick? _tick { get; set; } = null;
                private int? _value { get; set; } = null;
                private UInt64 _numBreakPoint { get; set; }
                private int _defaultValue { get; set; }
                /// <summary>
                /// -1 means the tick lies before the first breakpoint, or the lane has none.
                /// </summary>
                private int _curIndex { get; set; } = -1;
                private VP.WIVSMBreakPoint _curBreakPoint { get; set; }
                private VP.WIVSMBreakPoint _nextBreakPoint { get; set; }

                public AutomationData(UInt64 numBreakPoint, int defaultValue) {
                    _numBreakPoint = numBreakPoint;
                    _defaultValue = defaultValue;
                }
                /// <summary>
                /// Returns the lane value at tick. Before the first breakpoint this is the default,
                /// and after the last breakpoint it is the last breakpoint's value. Between two
                /// breakpoints it is a linear interpolation that is truncated to int.
                /// </summary>
                public int Value(VP.VSMAbsTick tick, GetBreakPoint getBreakPoint) {
                    var trel = new VP.VSMRelTick(tick.Tick);
                    if (_tick != null) {
                        // Repeating the same tick returns the cached value without touching
                        // breakpoints.
                        if (_tick.Value.Tick == tick.Tick) {
                            return _value != null ? _value.Value : _defaultValue;
                        }
                        else if (tick.Tick < _tick.Value.Tick) {
                            // A query earlier than the last one cannot be reached by stepping
                            // forward, so the whole cursor is reset and searched again.
                            _tick = null;
                            _value = null;
                            _curIndex = -1;
                            _curBreakPoint = null;
                            _nextBreakPoint = null;
                        }
                    }
                    // Fresh search: finds the last breakpoint at or before the tick, or -1. The
                    // next index then points at breakpoint 0 when the tick is before every
                    // breakpoint.
                    if (_tick == null) {
                        var curindex = BreakPointIndexAt(trel, _numBreakPoint, getBreakPoint);
                        _curIndex = curindex != null ? (int)curindex : -1;
                        if (_curIndex >= 0) {
                            _curBreakPoint = getBreakPoint((UInt64)_curIndex);
                            _value = _curBreakPoint.Value;
                        }
                        else {
                            // With no current breakpoint, no interpolation happens below, so the
                            // default holds until the first breakpoint is reached.
                            _value = _defaultValue;
                        }
                        if ((UInt64)(_curIndex + 1) < _numBreakPoint) {
                            _nextBreakPoint = getBreakPoint((UInt64)(_curIndex + 1));
                        }
                    }
                    else {
                        // Forward query: steps past every breakpoint whose position is at or
                        // before the tick; next becomes null after the last one.
                        while (_nextBreakPoint != null && _nextBreakPoint.RelPosition.Tick <= trel.Tick) {
                            _curBreakPoint = _nextBreakPoint;
                            _value = _curBreakPoint.Value;
                            ++_curIndex;
                            if ((UInt64)(_curIndex + 1) < _numBreakPoint) {
                                _nextBreakPoint = getBreakPoint((UInt64)(_curIndex + 1));
                            }
                            else {
                                _nextBreakPoint = null;
                            }
                        }
                    }
                    // Example: current breakpoint at tick 0 with value 100 and next at tick 480
                    // with value 0. At tick 120 this gives (0 - 100) * 120 / 480 = -25, so the
                    // value is 75.
                    if (_curBreakPoint != null && _nextBreakPoint != null) {
                        var curReltick = _curBreakPoint.RelPosition.Tick;
                        var curValue = _curBreakPoint.Value;
                        var nextReltick = _nextBreakPoint.RelPosition.Tick;
                        var nextValue = _nextBreakPoint.Value;
                        var value = (int)((double)(nextValue - curValue) * (tick.Tick - curReltick) / (nextReltick - curReltick));
                        _value = _curBreakPoint.Value + value;
                    }
                    _tick = tick;
                    return _value != null ? (int)_value : _defaultValue;
                }
            }
        }
        /// <summary>
        /// Creates the sequence's cursor on first use and then evaluates master volume.
        /// </summary>
        public Int32 Volume(VP.WIVSMSequence sequence, VP.VSMAbsTick tick) {
            TrackData td = null;
            if (!_dic.TryGetValue((IntPtr)sequence, out td)) {
                td = new TrackData(sequence);
                _dic[(IntPtr)sequence] = td;
            }
            return td._volume.Value(tick, sequence.GetMasterVolume);
        }

        public Int32 Volume(VP.WIVSMTrack track, VP.VSMAbsTick tick) {
            TrackData td = null;
            if (!_dic.TryGetValue((IntPtr)track, out td)) {
                td = new TrackData(track);
                _dic[(IntPtr)track] = td;
            }
            return td._volume.Value(tick, track.GetVolume);
        }

        /// <summary>
        /// A track entry always has a panpot cursor, so this is only reached with track-built
        /// TrackData.
        /// </summary>
        public Int32 Panpot(VP.WIVSMTrack track, VP.VSMAbsTick tick) {
            TrackData td = null;
            if (!_dic.TryGetValue((IntPtr)track, out td)) {
                td = new TrackData(track);
                _dic[(IntPtr)track] = td;
            }
            return td._panpot.Value(tick, track.GetPanpot);
        }

        /// <summary>
        /// Has no effect if the sequence was never queried; the next Volume call builds a fresh
        /// cursor anyway.
        /// </summary>
        public void ClearVolume(VP.WIVSMSequence sequence) {
            TrackData td = null;
            if (_dic.TryGetValue((IntPtr)sequence, out td)) {
                td.ClearVolume();
            }
        }

        public void ClearVolume(VP.WIVSMTrack track) {
            TrackData td = null;
            if (_dic.TryGetValue((IntPtr)track, out td)) {
                td.ClearVolume();
            }
        }

        public void ClearPanpot(VP.WIVSMTrack track) {
            TrackData td = null;
            if (_dic.TryGetValue((IntPtr)track, out td)) {
                td.ClearPanpot();
            }
        }

        /// <summary>
        /// Drops every cursor; each is rebuilt lazily on its next query.
        /// </summary>
        public void Clear() {
            _dic.Clear();
        }

        /// <summary>
        /// Binary search for the index of the last breakpoint whose position is at or before tick.
        /// Returns null when there are no breakpoints, no getter, the getter returns null, or the
        /// tick is before the first breakpoint.
        /// </summary>
        private static UInt64? BreakPointIndexAt(VP.VSMRelTick tick, UInt64 numBreakPoint, GetBreakPoint getBreakPoint) {
            if (getBreakPoint == null) {
                return null;
            }
            if (numBreakPoint == 0) {
                return null;
            }
            int l = 0;
            int u = (int)(numBreakPoint - 1);
            // Narrows l..u and returns at once on an exact tick match. It may stop with l on a
            // breakpoint past the tick.
            while (l < u) {
                int m = (l + u) >> 1;
                var bp = getBreakPoint((UInt64)m);
                if (bp == null) {
                    return null;
                }
                var cmp = bp.RelPosition.Tick - tick.Tick;
                if (cmp < 0) {
                    l = m + 1;
                }
                else if (cmp > 0) {
                    u = m - 1;
                }
                else {
                    return (UInt64)m;
                }
            }
            // Walks back from l to the nearest breakpoint at or before the tick. Example:
            // breakpoints at 0, 480 and 960 with query 700 end the loop at l = 2; 960 is too late,
            // so index 1 (480) is returned.
            for (; l >= 0; --l) {
                var bp = getBreakPoint((UInt64)l);
                if (bp == null) {
                    return null;
                }
                if (bp.RelPosition.Tick <= tick.Tick) {
                    return (UInt64)l;
                }
            }
            return null;
        }
    }
}
