/*
 * Keeps the audio engine's placements in step with the parts of a sequence, one placement per part
 * that has a file path. AudioPlacementManager gives each placement a user key that encodes the
 * part's track index. It asks the audio engine to create, add, replace or remove the placement,
 * and stores a PartInfo snapshot of the part under that key. Parts are matched to keys by their
 * native pointer, so every lookup scans the dictionary. SetupAllAudioPlacement rebuilds everything
 * from a sequence, and Int32.MinValue means "no key" throughout.
 */
using System;
using System.IO;
using System.Collections.Generic;

using System.Windows;

using VP = Ralleria.VOCALOID.VSM;
using VA = Ralleria.VOCALOID.AudioEngine.VEC;

namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// Snapshot of a part taken when its placement is registered: its type, native pointer and
    /// position in milliseconds. Later edits to the part do not update these fields.
    /// </summary>
    public class PartInfo
    {
        private VP.VSMPartType _type;
        /// <summary>
        /// Native pointer of the part, used as its identity when UserKeyFrom and
        /// AudioPlacementPartInfoFrom scan for a match.
        /// </summary>
        private IntPtr _unwrap;
        private double _msecBegin;
        private double _msecDuration;

        public VP.VSMPartType PartType { get { return _type; } }
        public IntPtr Unwrap { get { return _unwrap; } }
        public double MsecBegin { get { return _msecBegin; } }
        public double MsecDuration { get { return _msecDuration; } }
        public double MsecEnd { get { return MsecBegin + MsecDuration; } }

        /// <summary>
        /// The part's position is measured once, here; a part not yet attached to a track and
        /// sequence is recorded at 0 ms begin and 0 ms duration.
        /// </summary>
        public PartInfo(VP.WIVSMPart part) {
            _type = part.Type;
            _unwrap = (IntPtr)part;
            var i = PartPosMsec(part);
            _msecBegin = i.Item1;
            _msecDuration = i.Item2;
        }

        /// <summary>
        /// Tells whether the part still sits where it was when snapshotted, by recomputing its
        /// millisecond position and comparing begin and duration exactly.
        /// </summary>
        public bool PartPosEquals(VP.WIVSMPart part) {
            if (part == null) {
                return false;
            }
            var i = PartPosMsec(part);
            return _msecBegin == i.Item1 && _msecDuration == i.Item2;
        }

        /// <summary>
        /// Block TimePos and TimeLen are scaled by 1000 so they can be compared with the part's
        /// millisecond values, and the match must be exact. For example, TimePos 1.5 matches a part
        /// beginning at 1500 ms.
        /// </summary>
        public static bool PartPosEquals(VP.WIVSMPart part, VEM.WPartEffectBlock block) {
            if (part == null || block == null) {
                return false;
            }
            var i = PartPosMsec(part);
            var j = block.TimePos * 1000.0;
            var k = block.TimeLen * 1000.0;
            return i.Item1 == j && i.Item2 == k;
        }

        /// <summary>
        /// Reaches the sequence through part.Parent.Parent. Returns (begin, duration): begin is the
        /// ms from tick zero to AbsBegin, and duration is the ms from AbsBegin to AbsEnd. A null
        /// part or missing parent gives (0, 0).
        /// </summary>
        public static Tuple<double, double> PartPosMsec(VP.WIVSMPart part) {
            var sequence = part?.Parent?.Parent;
            if (sequence == null) {
                return Tuple.Create(0.0, 0.0);
            }
            return Tuple.Create(sequence.GetMillisecFromTick(VP.VSMAbsTick.Zero, part.AbsBegin), sequence.GetMillisecFromTick(part.AbsBegin, part.AbsEnd));
        }
    }

    public class AudioPlacementManager
    {
        /// <summary>
        /// Key layout is trackIndex * 1000000 + counter, so userkey / ConstUsrkey recovers the
        /// track index that the engine calls take as their first argument.
        /// </summary>
        private static readonly int ConstUsrkey = 1000000;

        /// <summary>
        /// Maps each user key to the part it was created for, and holds only placements that the
        /// engine accepted.
        /// </summary>
        private Dictionary<int, PartInfo> _userkeyDictionary = new Dictionary<int, PartInfo>();

        // ユーザーキーのカウンタ...
		private Int32 _userkeyCounter = 0;

        /// <summary>
        /// Engine results are ignored here, so the dictionary is emptied even if a removal fails.
        /// </summary>
        public void RemoveAllAudioPlacement() {
            foreach (var userkey in _userkeyDictionary.Keys) {
                VOCALOID.AudioEngine.VEC.VECRemoveAudioPlacement((uint)(userkey / ConstUsrkey), userkey);
            }
            _userkeyDictionary.Clear();
        }

        /// <summary>
        /// Clears every existing placement first, so a null sequence leaves the manager empty. Each
        /// part is then added, and parts without a file path are skipped by AddAudioPlacement.
        /// </summary>
        public void SetupAllAudioPlacement(VP.WIVSMSequence sequence) {
            RemoveAllAudioPlacement();

            if (sequence == null) {
                return;
            }

            foreach (var track in sequence.Tracks) {
                foreach (var part in track.Parts) {
                    AddAudioPlacement(sequence, part);
                }
            }
        }

        /// <summary>
        /// Builds the key for the part's track from the running counter, but does not advance the
        /// counter; AddAudioPlacement does that only after success.
        /// </summary>
        private Int32 CreateUserKey(VP.WIVSMSequence sequence, VP.WIVSMPart part) {
            var track = part?.Parent;
            if (sequence == null) {
                return Int32.MinValue;
            }
            ulong trackIndex = sequence.IndexOf(track);
            if (_userkeyCounter >= ConstUsrkey) {
                return Int32.MinValue;
            }
            // Example: track index 2 and counter 5 give 2000005, and 2000005 / 1000000 gives track
            // 2 back.
            Int32 userkey = (Int32)trackIndex * ConstUsrkey + _userkeyCounter;
            // After the counter wraps to 0, a key still in use is refused rather than shared.
            if (HasUserKey(userkey)) {
                return Int32.MinValue;
            }
            return userkey;
        }

        /// <summary>
        /// True only when this exact native part has a registered placement.
        /// </summary>
        public bool HasUserKey(VP.WIVSMPart part) {
            if (UserKeyFrom(part) == Int32.MinValue) {
                return false;
            }
            return true;
        }

        public bool HasUserKey(Int32 userkey) {
            foreach (var key in _userkeyDictionary.Keys) {
                if (key == userkey) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Linear scan by native pointer; returns Int32.MinValue when the part is not registered.
        /// </summary>
        public Int32 UserKeyFrom(VP.WIVSMPart part) {
            foreach (var map in _userkeyDictionary) {
                if ((IntPtr)part == map.Value.Unwrap) {
                    return map.Key;
                }
            }
            return Int32.MinValue;
        }

        public PartInfo AudioPlacementPartInfoFrom(VP.WIVSMPart part) {
            foreach (var map in _userkeyDictionary.Values) {
                if ((IntPtr)part == map.Unwrap) {
                    return map;
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the dictionary indexer directly, so an unknown key throws KeyNotFoundException
        /// instead of returning null.
        /// </summary>
        public PartInfo AudioPlacementPartInfoFrom(Int32 userkey) {
            return _userkeyDictionary[userkey];
        }

        /// <summary>
        /// Returns IntPtr.Zero on any rejected input or engine failure. Callers treat Zero as
        /// "nothing created" and go no further.
        /// </summary>
        private static IntPtr CreateAudioPlacement(VP.WIVSMSequence sequence, VP.WIVSMPart part, Int32 userkey) {
            if (sequence == null || part == null) {
                return IntPtr.Zero;
            }
            if (String.IsNullOrEmpty(part.PartFilePath)) {
                return IntPtr.Zero;
            }
            if (userkey == Int32.MinValue) {
                return IntPtr.Zero;
            }

            var partType = part.Type;
            // Only MIDI parts start early by the sequence's presend time; audio parts use 0.
            var presendTime = partType == VP.VSMPartType.Midi ? sequence.PresendTime : 0.0;

            var audioPartPos = new VA.VETimeRange();
            // The start moves earlier by the presend time, and the length grows by the same
            // amount, so the end is unchanged; both are converted to seconds. Example: begin 2000
            // ms, duration 1000 ms and presend 300 ms give pos 1.7 s and len 1.3 s, which still
            // ends at 3.0 s.
            audioPartPos.pos = (sequence.GetMillisecFromTick(VP.VSMAbsTick.Zero, part.AbsBegin) - presendTime) / 1000.0;
            audioPartPos.len = (sequence.GetMillisecFromTick(part.AbsBegin, part.AbsEnd) + presendTime) / 1000.0;

            // The gap from AbsPosition to AbsBegin becomes a negative offset in seconds; a 500 ms
            // gap gives -0.5.
            var clipOffset = sequence.GetMillisecFromTick(part.AbsPosition, part.AbsBegin) / -1000.0;

            IntPtr placement = IntPtr.Zero;
            // A non-zero engine result is a failure.
            if (VA.VECCreateAudioPlacement(part.PartFilePath, audioPartPos, clipOffset, userkey, out placement) != 0) {
                return IntPtr.Zero;
            }

            // MIDI parts get a fade that takes the presend time in seconds, and all other types
            // get the audio part fade.
            if (partType == VP.VSMPartType.Midi) {
                VA.VECSetVocaloidPartFade(placement, presendTime / 1000);
            }
            else {
                VA.VECSetAudioPartFade(placement);
            }
            return placement;
        }

        /// <summary>
        /// The part must not be null, because PartFilePath is read before any null check. A part
        /// that is already registered is refused, so it cannot get two placements.
        /// </summary>
        public bool AddAudioPlacement(VP.WIVSMSequence sequence, VP.WIVSMPart part) {
            if (String.IsNullOrEmpty(part.PartFilePath)) {
                return false;
            }
            if (UserKeyFrom(part) != Int32.MinValue) {
                return false;
            }

            Int32 userkey = CreateUserKey(sequence, part);
            IntPtr placement = CreateAudioPlacement(sequence, part, userkey);
            if (placement == IntPtr.Zero)
            {
                return false;
            }
            // The placement goes to the track decoded from the key. A failure here leaves the
            // dictionary and counter untouched.
            if (VA.VECAddAudioPlacement((uint)(userkey / ConstUsrkey), placement) != 0) {
                return false;
            }
            PartInfo pi = new PartInfo(part);
            _userkeyDictionary.Add(userkey, pi);
            // The counter advances only on success and wraps to 0 at 1000000, which keeps it
            // within the key layout.
            _userkeyCounter++;
            if (_userkeyCounter >= ConstUsrkey) {
                _userkeyCounter = 0;
            }
            return true;
        }

        /// <summary>
        /// Keeps the existing key and swaps in a newly built placement. The stored PartInfo
        /// snapshot is left as it was at add time.
        /// </summary>
        public bool ReplaceAudioPlacement(VP.WIVSMSequence sequence, VP.WIVSMPart part) {
            Int32 userkey = UserKeyFrom(part);
            if (userkey == Int32.MinValue) {
                return false;
            }
            if (String.IsNullOrEmpty(part.PartFilePath)) {
                return false;
            }

            IntPtr placement = CreateAudioPlacement(sequence, part, userkey);
            if (placement == IntPtr.Zero) {
                return false;
            }
            if (VA.VECReplaceAudioPlacement((uint)(userkey / ConstUsrkey), placement) != 0) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// An unregistered part yields Int32.MinValue, which HasUserKey rejects, so the result is
        /// false.
        /// </summary>
        public bool RemoveAudioPlacement(VP.WIVSMPart part) {
            Int32 userkey = UserKeyFrom(part);
            return RemoveAudioPlacement(userkey);
        }

        public bool RemoveAudioPlacement(Int32 userkey) {
            if (!HasUserKey(userkey)) {
                return false;
            }

            // If the engine refuses the removal, the key stays registered and false is returned.
            if (VA.VECRemoveAudioPlacement((uint)(userkey / ConstUsrkey), userkey) != 0) {
                return false;
            }
            return _userkeyDictionary.Remove(userkey);
        }
    }
}
