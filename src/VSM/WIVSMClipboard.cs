/*
 * Wraps a clipboard object that lives in the native "vsm" library and is reached only through a
 * raw pointer. For each kind of copied item (time signatures, tempos, master volumes, tracks,
 * track volumes, panpots, MIDI parts, audio parts, notes, MIDI part controllers and vibrato
 * events, the last two split by type), it exposes a count, an indexed getter, a push and a clear,
 * each forwarding the pointer to a matching native entry point. Every native pointer that comes
 * back is wrapped in a new managed wrapper, and a zero pointer is turned into null. Helper methods
 * built on these primitives push whole collections, find the earliest position among stored items,
 * clear every list, and answer questions about what was copied. Instances can only be created
 * inside the assembly, from a non-zero pointer, and Destroy releases the native object.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM
{
    //========================================================================
    //
    //   クリップボードを使った編集のためのクラス
    //
    //========================================================================
    public class WIVSMClipboard
    {
        //====================================================================
        // ネイティブ関数
        //====================================================================

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_destroy", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMClipboard_destroy(IntPtr cppobjptr);

        /// <summary>
        /// The error code is read from the native object itself, so it reflects whatever the last
        /// native operation on this clipboard recorded, not only calls made through this wrapper.
        /// </summary>
        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_lastError", CallingConvention = CallingConvention.Cdecl)]
        private static extern VSMResult VIS_VSM_WIVSMClipboard_lastError(IntPtr cppobjptr);

        /// <summary>
        /// Counts come back as a native size_t, marshalled as UIntPtr, whose width follows the
        /// process bitness; the managed Num properties widen it to ulong on both 32-bit and 64-bit.
        /// </summary>
        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_numTimeSig", CallingConvention = CallingConvention.Cdecl)]
        private static extern UIntPtr VIS_VSM_WIVSMClipboard_numTimeSig(IntPtr cppobjptr);

        /// <summary>
        /// Indexed getters take the index as size_t; managed callers cast their ulong index to
        /// UIntPtr, and a zero return is treated by the wrappers below as "no element".
        /// </summary>
        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_timeSig", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMClipboard_timeSig(IntPtr cppobjptr, UIntPtr size_t_index);

        /// <summary>
        /// Push entry points receive the element's native pointer, obtained by the explicit IntPtr
        /// conversion of the managed wrapper, and return a pointer that the managed side wraps, or
        /// zero, which the managed side reads as failure.
        /// </summary>
        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_pushTimeSig", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMClipboard_pushTimeSig(IntPtr cppobjptr, IntPtr timeSig);

        /// <summary>
        /// Clear entry points return nothing, so the managed Clear methods cannot report whether
        /// anything was removed; the Num properties can be read afterwards to check.
        /// </summary>
        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_clearTimeSig", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_VSM_WIVSMClipboard_clearTimeSig(IntPtr cppobjptr);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_numTempo", CallingConvention = CallingConvention.Cdecl)]
        private static extern UIntPtr VIS_VSM_WIVSMClipboard_numTempo(IntPtr cppobjptr);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_tempo", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMClipboard_tempo(IntPtr cppobjptr, UIntPtr size_t_index);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_pushTempo", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMClipboard_pushTempo(IntPtr cppobjptr, IntPtr tempo);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_clearTempo", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_VSM_WIVSMClipboard_clearTempo(IntPtr cppobjptr);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_numMasterVolume", CallingConvention = CallingConvention.Cdecl)]
        private static extern UIntPtr VIS_VSM_WIVSMClipboard_numMasterVolume(IntPtr cppobjptr);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_masterVolume", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMClipboard_masterVolume(IntPtr cppobjptr, UIntPtr size_t_index);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_pushMasterVolume", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMClipboard_pushMasterVolume(IntPtr cppobjptr, IntPtr mastrervolume);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_clearMasterVolume", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_VSM_WIVSMClipboard_clearMasterVolume(IntPtr cppobjptr);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_numTrack", CallingConvention = CallingConvention.Cdecl)]
        private static extern UIntPtr VIS_VSM_WIVSMClipboard_numTrack(IntPtr cppobjptr);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_track", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMClipboard_track(IntPtr cppobjptr, UIntPtr size_t_index);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_pushTrack", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMClipboard_pushTrack(IntPtr cppobjptr, IntPtr track);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_clearTrack", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_VSM_WIVSMClipboard_clearTrack(IntPtr cppobjptr);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_numTrackVolume", CallingConvention = CallingConvention.Cdecl)]
        private static extern UIntPtr VIS_VSM_WIVSMClipboard_numTrackVolume(IntPtr cppobjptr);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_trackVolume", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMClipboard_trackVolume(IntPtr cppobjptr, UIntPtr size_t_index);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_pushTrackVolume", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMClipboard_pushTrackVolume(IntPtr cppobjptr, IntPtr trackVolume);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_clearTrackVolume", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_VSM_WIVSMClipboard_clearTrackVolume(IntPtr cppobjptr);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_numPanpot", CallingConvention = CallingConvention.Cdecl)]
        private static extern UIntPtr VIS_VSM_WIVSMClipboard_numPanpot(IntPtr cppobjptr);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_panpot", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMClipboard_panpot(IntPtr cppobjptr, UIntPtr size_t_index);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_pushPanpot", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMClipboard_pushPanpot(IntPtr cppobjptr, IntPtr panpot);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_clearPanpot", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_VSM_WIVSMClipboard_clearPanpot(IntPtr cppobjptr);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_numMidiPart", CallingConvention = CallingConvention.Cdecl)]
        private static extern UIntPtr VIS_VSM_WIVSMClipboard_numMidiPart(IntPtr cppobjptr);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_midiPart", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMClipboard_midiPart(IntPtr cppobjptr, UIntPtr size_t_index);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_pushMidiPart", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMClipboard_pushMidiPart(IntPtr cppobjptr, IntPtr midiPart);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_clearMidiPart", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_VSM_WIVSMClipboard_clearMidiPart(IntPtr cppobjptr);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_numAudioPart", CallingConvention = CallingConvention.Cdecl)]
        private static extern UIntPtr VIS_VSM_WIVSMClipboard_numAudioPart(IntPtr cppobjptr);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_audioPart", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMClipboard_audioPart(IntPtr cppobjptr, UIntPtr size_t_index);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_pushAudioPart", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMClipboard_pushAudioPart(IntPtr cppobjptr, IntPtr audioPart);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_clearAudioPart", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_VSM_WIVSMClipboard_clearAudioPart(IntPtr cppobjptr);

        /// <summary>
        /// Controller entry points take a VSMControllerType, so the clipboard keeps one separate
        /// controller list per type, and every count, get, push and clear applies to a single
        /// type's list.
        /// </summary>
        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_numMidiPartController", CallingConvention = CallingConvention.Cdecl)]
        private static extern UIntPtr VIS_VSM_WIVSMClipboard_numMidiPartController(IntPtr cppobjptr, VSMControllerType type);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_midiPartController", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMClipboard_midiPartController(IntPtr cppobjptr, VSMControllerType type, UIntPtr size_t_index);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_pushMidiPartController", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMClipboard_pushMidiPartController(IntPtr cppobjptr, VSMControllerType type, IntPtr midiController);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_clearMidiPartController", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_VSM_WIVSMClipboard_clearMidiPartController(IntPtr cppobjptr, VSMControllerType type);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_numNote", CallingConvention = CallingConvention.Cdecl)]
        private static extern UIntPtr VIS_VSM_WIVSMClipboard_numNote(IntPtr cppobjptr);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_note", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMClipboard_note(IntPtr cppobjptr, UIntPtr size_t_index);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_pushNote", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMClipboard_pushNote(IntPtr cppobjptr, IntPtr note);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_clearNote", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_VSM_WIVSMClipboard_clearNote(IntPtr cppobjptr);

        /// <summary>
        /// Vibrato events are likewise kept in one list per VSMVibratoEventType, so a count or
        /// clear here touches only the list of the type passed.
        /// </summary>
        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_numVibratoEvents", CallingConvention = CallingConvention.Cdecl)]
        private static extern UIntPtr VIS_VSM_WIVSMClipboard_numVibratoEvents(IntPtr cppobjptr, VSMVibratoEventType type);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_vibratoEvent", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMClipboard_vibratoEvent(IntPtr cppobjptr, VSMVibratoEventType type, UIntPtr size_t_index);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_pushVibratoEvent", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMClipboard_pushVibratoEvent(IntPtr cppobjptr, VSMVibratoEventType type, IntPtr vibratoEvent);

        [DllImport("vsm", EntryPoint = "VIS_VSM_WIVSMClipboard_clearVibratoEvent", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_VSM_WIVSMClipboard_clearVibratoEvent(IntPtr cppobjptr, VSMVibratoEventType type);

        //====================================================================

        // 同じアンマネージオブジェクトを指しているかどうか
        public override bool Equals(object obj)
        {
            // A null argument is never equal, which keeps Equals consistent with the usual
            // contract that x.Equals(null) is false.
            if (obj == null)
                return false;
            // The as-cast yields null for objects of any other type, so only clipboard wrappers
            // can compare equal.
            WIVSMClipboard other = obj as WIVSMClipboard;
            if (other == null)
                return false;
            // Equality is by native identity: two wrappers created separately around the same
            // native pointer compare equal even though they are different managed objects.
            return _cppObjPtr == other._cppObjPtr;
        }

        public override int GetHashCode()
        {
            // The hash is derived from the same pointer that Equals compares, so equal wrappers
            // hash alike; the cast to int keeps the low 32 bits, e.g. a pointer of 0x100000010
            // hashes to 0x10.
            return (int)_cppObjPtr.ToInt64();
        }

        // ポインタ表記
        protected IntPtr _cppObjPtr = IntPtr.Zero;
        
        // 外部からのコンストラクタ利用は禁止
        internal WIVSMClipboard(IntPtr pClipboard)
        {
            // Rejecting a zero pointer here means every constructed wrapper starts out attached to
            // a native object.
            if (pClipboard == IntPtr.Zero)
                throw new ArgumentException("アンマネージオブジェクトではない");
            
            // The pointer is stored without copying anything; this wrapper and any other holder of
            // the same pointer all refer to the same native clipboard.
            _cppObjPtr = pClipboard;
        }

        //====================================================================

        /// 最後にあったエラーを取得する
        public VSMResult LastError
        { get { return VIS_VSM_WIVSMClipboard_lastError(_cppObjPtr); } }

        // 拍子の定義数を取得する
        public ulong NumTimeSig
        {
            get {
                // Reading the count is a native call each time, so loops that test NumTimeSig in
                // their condition query the native side on every iteration.
                UIntPtr result = VIS_VSM_WIVSMClipboard_numTimeSig(_cppObjPtr);
                // UIntPtr.Size is 4 in a 32-bit process, so the value is read as 32 bits and
                // widened; in a 64-bit process it is read as 64 bits directly.
                if (UIntPtr.Size == 4) return result.ToUInt32();  // 32-bit
                else return result.ToUInt64();                    // 64-bit
            }
        }

        // テンポの定義数を取得する
        public ulong NumTempo
        {
            get
            {
                // Same width-dependent conversion as NumTimeSig: a count of 3 reads back as 3UL
                // under either bitness.
                UIntPtr result = VIS_VSM_WIVSMClipboard_numTempo(_cppObjPtr);
                if (UIntPtr.Size == 4) return result.ToUInt32();  // 32-bit
                else return result.ToUInt64();                    // 64-bit
            }
        }

        // マスターボリューム定義数を取得する
        public ulong NumMasterVolume
        {
            get
            {
                UIntPtr result = VIS_VSM_WIVSMClipboard_numMasterVolume(_cppObjPtr);
                if (UIntPtr.Size == 4) return result.ToUInt32();  // 32-bit
                else return result.ToUInt64();                    // 64-bit
            }
        }

        // トラック数を取得する
        public ulong NumTrack
        {
            get {
                // Track count, converted the same way as the other counts;
                // HasCopiedOneTrackObjects does not use it but compares the parents of parts,
                // volumes and panpots.
                UIntPtr result = VIS_VSM_WIVSMClipboard_numTrack(_cppObjPtr);
                if (UIntPtr.Size == 4) return result.ToUInt32();  // 32-bit
                else return result.ToUInt64();                    // 64-bit
            }
        }

        // トラックボリューム定義数を取得する
        public ulong NumTrackVolume
        {
            get {
                UIntPtr result = VIS_VSM_WIVSMClipboard_numTrackVolume(_cppObjPtr);
                if (UIntPtr.Size == 4) return result.ToUInt32();  // 32-bit
                else return result.ToUInt64();                    // 64-bit
            }
        }

        // パンポット定義数を取得する
        public ulong NumPanpot
        {
            get {
                UIntPtr result = VIS_VSM_WIVSMClipboard_numPanpot(_cppObjPtr);
                if (UIntPtr.Size == 4) return result.ToUInt32();  // 32-bit
                else return result.ToUInt64();                    // 64-bit
            }
        }

        // MIDIパートの数を取得する
        public ulong NumMidiPart
        {
            get {
                // MIDI part count; GetFirstPositionPushedParts and HasCopiedOneTrackObjects both
                // loop up to this value.
                UIntPtr result = VIS_VSM_WIVSMClipboard_numMidiPart(_cppObjPtr);
                if (UIntPtr.Size == 4) return result.ToUInt32();  // 32-bit
                else return result.ToUInt64();                    // 64-bit
            }
        }

        // オーディオパートの数を取得する
        public ulong NumAudioPart
        {
            get {
                UIntPtr result = VIS_VSM_WIVSMClipboard_numAudioPart(_cppObjPtr);
                if (UIntPtr.Size == 4) return result.ToUInt32();  // 32-bit
                else return result.ToUInt64();                    // 64-bit
            }
        }

        // ノート定義数を取得する
        public ulong NumNote
        {
            get {
                // Note count; notes have no GetFirstPosition helper and are not checked by
                // HasCopiedOneTrackObjects.
                UIntPtr result = VIS_VSM_WIVSMClipboard_numNote(_cppObjPtr);
                if (UIntPtr.Size == 4) return result.ToUInt32();  // 32-bit
                else return result.ToUInt64();                    // 64-bit
            }
        }

        //====================================================================

        // WIVSMClipboardのメモリを解放する
        public bool Destroy()
        {
            // The pointer is cleared only when the native side reports success; on false it is
            // kept, so the same native object is still referenced and the call can be repeated.
            bool result = VIS_VSM_WIVSMClipboard_destroy(_cppObjPtr);
            if (result)
                _cppObjPtr = IntPtr.Zero;
            return result;
        }

        // 拍子のリストを取得する
        public WIVSMTimeSig GetTimeSig(ulong index)
        {
            // Valid indices run from 0 to NumTimeSig - 1; how the native side handles an
            // out-of-range index is decided there, and only a zero pointer is mapped to null here.
            IntPtr result = VIS_VSM_WIVSMClipboard_timeSig(_cppObjPtr, (UIntPtr)index);
            return result == IntPtr.Zero? null : new WIVSMTimeSig(result);
        }

        // 拍子を追加する
        public WIVSMTimeSig PushTimeSig(WIVSMTimeSig timeSig)
        {
            if (timeSig == null) return null;
            // A null argument returns null without any native call, so callers see the same null
            // for "nothing given" as for a native push failure.
            IntPtr result = VIS_VSM_WIVSMClipboard_pushTimeSig(_cppObjPtr, (IntPtr)timeSig);
            // The returned wrapper wraps the pointer that the native push returns, not the
            // argument, so it refers to whatever element the native side reports as stored.
            return result == IntPtr.Zero? null : new WIVSMTimeSig(result);
        }

        // 拍子の定義を削除する
        public void ClearTimeSig()
        {
            // Removes every stored time signature in one native call; nothing is returned, so
            // success can only be checked through NumTimeSig.
            VIS_VSM_WIVSMClipboard_clearTimeSig(_cppObjPtr);
        }

        // テンポのリストを取得する
        public WIVSMTempo GetTempo(ulong index)
        {
            IntPtr result = VIS_VSM_WIVSMClipboard_tempo(_cppObjPtr, (UIntPtr)index);
            return result == IntPtr.Zero? null : new WIVSMTempo(result);
        }

        // テンポを追加する
        public WIVSMTempo PushTempo(WIVSMTempo tempo)
        {
            if (tempo == null) return null;
            // Same pattern as PushTimeSig: a null input or a zero native result both give null,
            // and anything else gives a new wrapper around the returned pointer.
            IntPtr result = VIS_VSM_WIVSMClipboard_pushTempo(_cppObjPtr, (IntPtr)tempo);
            return result == IntPtr.Zero? null : new WIVSMTempo(result);
        }

        // テンポの定義を削除する
        public void ClearTempo()
        {
            VIS_VSM_WIVSMClipboard_clearTempo(_cppObjPtr);
        }

        // マスターボリュームのリストを取得する
        public WIVSMMasterVolume GetMasterVolume(ulong index)
        {
            IntPtr result = VIS_VSM_WIVSMClipboard_masterVolume(_cppObjPtr, (UIntPtr)index);
            return result == IntPtr.Zero? null : new WIVSMMasterVolume(result);
        }

        // マスターボリュームを追加する
        public WIVSMMasterVolume PushMasterVolume(WIVSMMasterVolume masterVolume)
        {
            if (masterVolume == null) return null;
            IntPtr result = VIS_VSM_WIVSMClipboard_pushMasterVolume(_cppObjPtr, (IntPtr)masterVolume);
            return result == IntPtr.Zero ? null : new WIVSMMasterVolume(result);
        }

        // マスターボリュームの定義を削除する
        public void ClearMasterVolume()
        {
            VIS_VSM_WIVSMClipboard_clearMasterVolume(_cppObjPtr);
        }

        // トラックのリストを取得する
        public WIVSMTrack GetTrack(ulong index)
        {
            IntPtr result = VIS_VSM_WIVSMClipboard_track(_cppObjPtr, (UIntPtr)index);
            return result == IntPtr.Zero? null : new WIVSMTrack(result);
        }

        // トラックを追加する
        public WIVSMTrack PushTrack(WIVSMTrack track)
        {
            if (track == null) return null;
            // PushTracks calls this for each element and treats a null result as the signal to
            // stop.
            IntPtr result = VIS_VSM_WIVSMClipboard_pushTrack(_cppObjPtr, (IntPtr)track);
            return result == IntPtr.Zero? null : new WIVSMTrack(result);
        }

        // トラックの定義を削除する
        public void ClearTrack()
        {
            VIS_VSM_WIVSMClipboard_clearTrack(_cppObjPtr);
        }

        // トラックボリュームのリストを取得する
        public WIVSMTrackVolume GetTrackVolume(ulong index)
        {
            IntPtr result = VIS_VSM_WIVSMClipboard_trackVolume(_cppObjPtr, (UIntPtr)index);
            return result == IntPtr.Zero? null : new WIVSMTrackVolume(result);
        }

        // トラックボリュームを追加する
        public WIVSMTrackVolume PushTrackVolume(WIVSMTrackVolume trackVolume)
        {
            if (trackVolume == null) return null;
            IntPtr result = VIS_VSM_WIVSMClipboard_pushTrackVolume(_cppObjPtr, (IntPtr)trackVolume);
            return result == IntPtr.Zero? null : new WIVSMTrackVolume(result);
        }

        // トラックボリュームの定義を削除する
        public void ClearTrackVolume()
        {
            VIS_VSM_WIVSMClipboard_clearTrackVolume(_cppObjPtr);
        }

        // パンポットのリストを取得する
        public WIVSMPanpot GetPanpot(ulong index)
        {
            IntPtr result = VIS_VSM_WIVSMClipboard_panpot(_cppObjPtr, (UIntPtr)index);
            return result == IntPtr.Zero ? null : new WIVSMPanpot(result);
        }

        // パンポットを追加する
        public WIVSMPanpot PushPanpot(WIVSMPanpot panpot)
        {
            if (panpot == null) return null;
            IntPtr result = VIS_VSM_WIVSMClipboard_pushPanpot(_cppObjPtr, (IntPtr)panpot);
            return result == IntPtr.Zero ? null : new WIVSMPanpot(result);
        }

        // パンポットの定義を削除する
        public void ClearPanpot()
        {
            VIS_VSM_WIVSMClipboard_clearPanpot(_cppObjPtr);
        }

        // MIDIパートのリストを取得する
        public WIVSMMidiPart GetMidiPart(ulong index)
        {
            IntPtr result = VIS_VSM_WIVSMClipboard_midiPart(_cppObjPtr, (UIntPtr)index);
            // Returns a MIDI part wrapper whose Parent and AbsPosition are read by the helper
            // methods further down.
            return result == IntPtr.Zero? null : new WIVSMMidiPart(result);
        }

        // MIDIパートを追加する
        public WIVSMMidiPart PushMidiPart(WIVSMMidiPart midiPart)
        {
            if (midiPart == null) return null;
            // The argument is a WIVSMMidiPart; PushParts builds one from a generic WIVSMPart
            // before calling this.
            IntPtr result = VIS_VSM_WIVSMClipboard_pushMidiPart(_cppObjPtr, (IntPtr)midiPart);
            return result == IntPtr.Zero? null : new WIVSMMidiPart(result);
        }

        // MIDIパートの定義を削除する
        public void ClearMidiPart()
        {
            VIS_VSM_WIVSMClipboard_clearMidiPart(_cppObjPtr);
        }

        // オーディオパートのリストを取得する
        public WIVSMAudioPart GetAudioPart(ulong index)
        {
            IntPtr result = VIS_VSM_WIVSMClipboard_audioPart(_cppObjPtr, (UIntPtr)index);
            return result == IntPtr.Zero ? null : new WIVSMAudioPart(result);
        }

        // オーディオパートを追加する
        public WIVSMAudioPart PushAudioPart(WIVSMAudioPart audioPart)
        {
            if (audioPart == null) return null;
            IntPtr result = VIS_VSM_WIVSMClipboard_pushAudioPart(_cppObjPtr, (IntPtr)audioPart);
            return result == IntPtr.Zero ? null : new WIVSMAudioPart(result);
        }

        // オーディオパートの定義を削除する
        public void ClearAudioPart()
        {
            VIS_VSM_WIVSMClipboard_clearAudioPart(_cppObjPtr);
        }

        // MIDIパートに定義されているコントローラの定義数を取得する
        public ulong GetNumMidiPartController(VSMControllerType type)
        {
            // Counts only the list for the given controller type; HasCopyMidiController calls this
            // once per enum value to test whether any list is non-empty.
            UIntPtr result = VIS_VSM_WIVSMClipboard_numMidiPartController(_cppObjPtr, type);
            if (UIntPtr.Size == 4) return result.ToUInt32();  // 32-bit
            else return result.ToUInt64();                    // 64-bit
        }

        // MIDIパートに定義されているコントローラのリストを取得する
        public WIVSMMidiController GetMidiPartController(VSMControllerType type, ulong index)
        {
            // The index is relative to the chosen type's list, so index 0 under two different
            // types refers to two different entries.
            IntPtr result = VIS_VSM_WIVSMClipboard_midiPartController(_cppObjPtr, type, (UIntPtr)index);
            return result == IntPtr.Zero ? null : new WIVSMMidiController(result);
        }

        // MIDIパートにコントローラを追加する
        public WIVSMMidiController PushMidiPartController(VSMControllerType type, WIVSMMidiController midiController)
        {
            if (midiController == null) return null;
            // The type argument decides which per-type list receives the controller, so pushing
            // under the wrong type stores it in a different list from the one later queried.
            IntPtr result = VIS_VSM_WIVSMClipboard_pushMidiPartController(_cppObjPtr, type, (IntPtr)midiController);
            return result == IntPtr.Zero ? null : new WIVSMMidiController(result);
        }

        // MIDIパートのコントローラ定義を削除する
        public void ClearMidiPartController(VSMControllerType type)
        {
            VIS_VSM_WIVSMClipboard_clearMidiPartController(_cppObjPtr, type);
        }

        // ノートのリストを取得する
        public WIVSMNote GetNote(ulong index)
        {
            IntPtr result = VIS_VSM_WIVSMClipboard_note(_cppObjPtr, (UIntPtr)index);
            return result == IntPtr.Zero ? null : new WIVSMNote(result);
        }

        // ノートを追加する
        public WIVSMNote PushNote(WIVSMNote note)
        {
            if (note == null) return null;
            IntPtr result = VIS_VSM_WIVSMClipboard_pushNote(_cppObjPtr, (IntPtr)note);
            return result == IntPtr.Zero ? null : new WIVSMNote(result);
        }

        // ノートの定義を削除する
        public void ClearNote()
        {
            VIS_VSM_WIVSMClipboard_clearNote(_cppObjPtr);
        }

        //12.0.0 Added VibratoEvent
        public ulong GetNumVibratoEvents(VSMVibratoEventType type)
        {
            // Counts entries of one vibrato event type only, converted to ulong the same way as
            // the Num properties.
            UIntPtr result = VIS_VSM_WIVSMClipboard_numVibratoEvents(_cppObjPtr, type);
            if (UIntPtr.Size == 4) return result.ToUInt32();  // 32-bit
            else return result.ToUInt64();                    // 64-bit
        }
        /// <summary>
        /// Index is relative to the list of the given type; a zero native result becomes null.
        /// </summary>
        public WIVSMVibratoEvent GetVibratoEvent(VSMVibratoEventType type, ulong index)
        {
            IntPtr result = VIS_VSM_WIVSMClipboard_vibratoEvent(_cppObjPtr, type, (UIntPtr)index);
            return result == IntPtr.Zero ? null : new WIVSMVibratoEvent(result);
        }
        /// <summary>
        /// Same null handling as the other pushes: a null event returns null without calling native
        /// code.
        /// </summary>
        public WIVSMVibratoEvent PushVibratoEvent(VSMVibratoEventType type, WIVSMVibratoEvent vibratoEvent)
        {
            if (vibratoEvent == null) return null;
            IntPtr result = VIS_VSM_WIVSMClipboard_pushVibratoEvent(_cppObjPtr, type, (IntPtr)vibratoEvent);
            return result == IntPtr.Zero ? null : new WIVSMVibratoEvent(result);
        }
        /// <summary>
        /// Clears only the given type's vibrato list; ClearAll loops over every enum value to empty
        /// all of them.
        /// </summary>
        public void ClearVibratoEvent(VSMVibratoEventType type)
        {
            VIS_VSM_WIVSMClipboard_clearVibratoEvent(_cppObjPtr, type);
        }

        //--------------------------------------
        // 以下、編集に不都合を起こさないよう作った補助情報取得機能
        //--------------------------------------

        ///全てのオブジェクトを消す
        public void ClearAll()
        {
            /// MasterVolume
            ClearMasterVolume();

            /// MidiPart
            ClearMidiPart();

            /// Note
            VSMControllerType[] con = (VSMControllerType[])Enum.GetValues(typeof(VSMControllerType));
            // Enum.GetValues lists every value declared in VSMControllerType, so each per-type
            // controller list gets its own clear call; ClearMidiPart alone does not empty these
            // lists.
            foreach (var c in con)
                ClearMidiPartController(c);
            // Notes are cleared after the controller lists; both are cleared unconditionally,
            // whether or not they hold anything.
            ClearNote();

            /// Panpot
            ClearPanpot();

            /// Tempo
            ClearTempo();

            /// TimeSig
            ClearTimeSig();

            /// Track
            ClearTrack();

            /// TrackVolume
            ClearTrackVolume();

            /// VibratoEvent
            VSMVibratoEventType[] vibratoTypes = (VSMVibratoEventType[])Enum.GetValues(typeof(VSMVibratoEventType));
            // As with controllers, each declared VSMVibratoEventType value gets its own clear
            // call, because vibrato events are stored per type.
            foreach (var type in vibratoTypes)
                ClearVibratoEvent(type);

            // Audio parts are cleared last; after ClearAll every Num property and per-type count
            // should read zero, assuming every native clear succeeds, which cannot be checked here
            // because the clears return nothing.
            ClearAudioPart();
        }

        /// Timesigを全部追加する
        /// @param timesigs 拍子のリスト
        /// @return 成功したらtrue
        public bool PushTimeSigs(IEnumerable<WIVSMTimeSig> timesigs)
        {
            // Pushing stops at the first failure, and elements already pushed stay in the
            // clipboard, so a false result can leave a partial set that the caller may need to
            // clear.
            foreach (var timeSig in timesigs)
            {
                // A null element also stops the loop, because PushTimeSig returns null for a null
                // argument.
                if (PushTimeSig(timeSig) == null)
                    return false;
            }
            // An empty collection pushes nothing and still returns true.
            return true;
        }

        /// <summary>
        /// Time signatures store a bar position, so a sequence is needed to turn each bar into a
        /// tick before comparing; when no time signature is stored the loop never runs and
        /// int.MaxValue comes back as a sentinel.
        /// </summary>
        public int GetFirstPositionPushedTimeSigs(WIVSMSequence seq)
        {
            int result = int.MaxValue;
            for (ulong i = 0; i < NumTimeSig; i++)
            {
                // Each bar is converted with seq.GetTickFromBar and the smallest tick wins; for
                // example, signatures at bars whose ticks are 3840 and 1920 give 1920.
                result = Math.Min(result, seq.GetTickFromBar(GetTimeSig(i).PosBar).Tick);
            }
            return result;
        }

        /// Tempoを全部追加する
        /// @param tempos テンポのリスト
        /// @return 成功したらtrue
        public bool PushTempos(IEnumerable<WIVSMTempo> tempos)
        {
            foreach (var tempo in tempos)
            {
                if (PushTempo(tempo) == null)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Tempos store a relative position directly, so no sequence is needed; the minimum is
        /// taken over the int-cast positions.
        /// </summary>
        public int GetFirstPositionPushedTempos()
        {
            int result = int.MaxValue;
            for (ulong i = 0; i < NumTempo; i++)
            {
                // For tempos at relative positions 480 and 1920, the loop keeps 480; an empty
                // clipboard returns int.MaxValue.
                result = Math.Min(result, (int)this.GetTempo(i).RelPosition);
            }
            return result;
        }

        /// MasterVolumeを全部追加する
        /// @param volumes マスターボリュームのリスト
        /// @return 成功したらtrue
        public bool PushMasterVolumes(IEnumerable<WIVSMMasterVolume> volumes)
        {
            foreach (var volume in volumes)
            {
                if (PushMasterVolume(volume) == null)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Same scan as tempos, over master volumes: smallest RelPosition cast to int, or
        /// int.MaxValue when there are none.
        /// </summary>
        public int GetFirstPositionPushedMasterVolumes()
        {
            int result = int.MaxValue;
            for (ulong i = 0; i < NumMasterVolume; i++)
            {
                result = Math.Min(result, (int)(GetMasterVolume(i).RelPosition));
            }
            return result;
        }

        /// Trackを全部追加する
        /// @param tracks トラックのリスト
        /// @return 成功したらtrue
        public bool PushTracks(IEnumerable<WIVSMTrack> tracks)
        {
            foreach (var track in tracks)
            {
                if (PushTrack(track) == null)
                    return false;
            }
            return true;
        }

        /// Partを全部追加する
        /// @param parts Partのリスト
        /// @return 成功したらtrue
        public bool PushParts(IEnumerable<WIVSMPart> parts)
        {
            // Parts are dispatched by their Type because the clipboard keeps MIDI and audio parts
            // in separate native lists.
            foreach (var part in parts)
            {
                // A null part ends the whole push with false, leaving any earlier parts in place.
                if (part == null)
                    return false;

                // Only Midi and Audio types are handled; a part of any other type matches no case
                // and is skipped without being counted as a failure.
                switch (part.Type)
                {
                    case VSMPartType.Midi:
                        {
                            // The generic part is wrapped as a WIVSMMidiPart before pushing, since
                            // PushMidiPart takes that wrapper type.
                            var midiPart = new WIVSMMidiPart(part);
                            if (PushMidiPart(midiPart) == null)
                                return false;
                        }
                        break;

                    case VSMPartType.Audio:
                        {
                            // Same for audio: the part is wrapped as a WIVSMAudioPart so it can go
                            // to the audio part list.
                            var audioPart = new WIVSMAudioPart(part);
                            if (PushAudioPart(audioPart) == null)
                                return false;
                        }
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// Scans both part lists together, so the result is the earliest start among MIDI and audio
        /// parts alike, in absolute ticks.
        /// </summary>
        public int GetFirstPositionPushedParts()
        {
            int result = int.MaxValue;
            // With both lists empty, the sentinel is returned at once; this matches what the loops
            // would give, since neither would run.
            if (NumMidiPart == 0 && NumAudioPart == 0)
            {
                return result; //Max
            }

            for (UInt64 i = 0; i < NumMidiPart; i++)
            {
                // MIDI parts contribute their AbsPosition tick; for example, a MIDI part at 1920
                // followed by an audio part at 960 leaves result at 1920 after this loop.
                result = Math.Min(result, GetMidiPart(i).AbsPosition.Tick);
            }
            for (UInt64 i = 0; i < NumAudioPart; i++)
            {
                // Audio parts contribute AbsBegin instead; continuing the example, 960 replaces
                // 1920, so the method returns 960.
                result = Math.Min(result, GetAudioPart(i).AbsBegin.Tick);
            }
            return result;
        }

        /// TrackVolumeを全部追加する
        /// @param volumes トラックボリュームのリスト
        /// @return 成功したらtrue
        public bool PushTrackVolumes(IEnumerable<WIVSMTrackVolume> volumes)
        {
            // Stops at the first failed or null volume; earlier volumes remain pushed.
            foreach (var volume in volumes)
            {
                if (PushTrackVolume(volume) == null)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Smallest relative position among track volumes, cast to int; int.MaxValue when none are
        /// stored.
        /// </summary>
        public int GetFirstPositionPushedTrackVolumes()
        {
            int result = int.MaxValue;
            for (ulong i = 0; i < NumTrackVolume; i++)
            {
                result = Math.Min(result, (int)(GetTrackVolume(i).RelPosition));
            }
            return result;
        }

        /// Panpot全部追加する
        /// @param panpots パンポットのリスト
        /// @return 成功したらtrue
        public bool PushPanpots(IEnumerable<WIVSMPanpot> panpots)
        {
            foreach (var panpot in panpots)
            {
                if (PushPanpot(panpot) == null)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Same scan over panpots; with panpots at 240 and 720 the result is 240.
        /// </summary>
        public int GetFirstPositionPushedPanpots()
        {
            int result = int.MaxValue;
            for (ulong i = 0; i < NumPanpot; i++)
            {
                result = Math.Min(result, (int)(GetPanpot(i).RelPosition));
            }
            return result;
        }

        /// Copyしたデータの内、コントローラが入っているかどうか
        public bool HasCopyMidiController()
        {
            // Returns true as soon as any controller type other than the three skipped below has
            // at least one entry, so the cost depends on how early a non-empty list is found.
            VSMControllerType[] controllers = (VSMControllerType[])Enum.GetValues(typeof(VSMControllerType));
            foreach (var controller in controllers)
            {
                // SONS230、整数部コントローラの0番は個別のコントローラとしてみない
                if (controller == VSMControllerType.DynamicsHmm ||
                    controller == VSMControllerType.PitchBendHmm ||
                    controller == VSMControllerType.WeightHmm)
                    continue;

                // For example, if only one type's list holds two entries, its count of 2 passes
                // this test and the method returns true; if the only stored controllers are of a
                // skipped type, the method returns false.
                if (GetNumMidiPartController(controller) > 0)
                    return true;
            }
            return false;
        }

        /// Copyしたオブジェクトが1つのトラック上にあるかどうか
        public bool HasCopiedOneTrackObjects()
        {
            // すべてのpartを確認
            WIVSMTrack track = null;
            // The first parent found becomes the reference, and every later item must match it
            // according to WIVSMTrack.Equals; items are checked in this order: MIDI parts, audio
            // parts, track volumes, then panpots.
            for (ulong i = 0; i < NumMidiPart; i++)
            {
                WIVSMMidiPart part = GetMidiPart(i);
                // While track is still null, each item's Parent is taken as the reference, so a
                // null Parent simply passes the choice on to the next item.
                if (track == null)
                    track = part.Parent;
                else if (track.Equals(part.Parent) == false)
                    return false;
            }
            // Audio parts are compared against the same reference as MIDI parts, so mixing MIDI
            // and audio parts from one track still counts as one track.
            for (ulong i = 0; i < NumAudioPart; i++)
            {
                WIVSMAudioPart part = GetAudioPart(i);
                if (track == null)
                    track = part.Parent;
                else if (track.Equals(part.Parent) == false)
                    return false;
            }

            // すべてのトラックボリュームを確認
            for (ulong i = 0; i < NumTrackVolume; i++)
            {
                // Track volumes take part in the same check, so a volume from another track makes
                // the result false even if all parts share one track.
                WIVSMTrackVolume volume = GetTrackVolume(i);
                if (track == null)
                    track = volume.Parent;
                else if (track.Equals(volume.Parent) == false)
                    return false;
            }

            // すべてのパンポットを確認
            for (ulong i = 0; i < NumPanpot; i++)
            {
                // Panpots are the last list checked; tempos, time signatures, master volumes,
                // notes, controllers and vibrato events are not examined by this method.
                WIVSMPanpot panpot = GetPanpot(i);
                if (track == null)
                    track = panpot.Parent;
                else if (track.Equals(panpot.Parent) == false)
                    return false;
            }

            // ここまで来た＝1つのトラック上に乗っている（かもしれないし、全部からかもしれないし）
            // NULLだった場合、中身が空っぽだった＝falseを返す
            return track != null;
        }
    }
}
