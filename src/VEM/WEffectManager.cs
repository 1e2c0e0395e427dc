/*
 * Wraps a native effect manager handle, created from a folder to search for effect modules, and
 * exposes its collected effect modules and its master, track and part effect blocks to managed
 * code. The raw P/Invoke entry points take the handle held in _cppObjPtr and a block ID. For track
 * and part blocks, that ID is the native pointer of the VSM track or part, so the overloads that
 * take VSM objects cast them to IntPtr and delegate to the raw methods. The lookups EffectBlockOf,
 * TrackBlockOf and PartBlockOf are combined by SetEffectBlock to find or create a block. The two
 * SynchronizeAudioEffect overloads then load effects and copy bypass flags and parameter values
 * from the VSM side into those blocks. RecreateTempoInfo turns the sequence's tempo map into
 * position and tempo pairs for the native side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using VSM = Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VEM
{
    /// <summary>
    /// 表現ツール EFFECT MANAGER のラッパークラスです
    /// </summary>
    public class WEffectManager : IDisposable
    {
        /// <summary>
        /// Each native entry point below is resolved from the EffectsManager library with the cdecl
        /// convention. Every one except create takes the handle in _cppObjPtr as its first
        /// argument, and string arguments are sent as UTF-16 wide-character pointers.
        /// </summary>
        [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VEM_EffectManager_create([In] [MarshalAs(UnmanagedType.LPWStr)] string effectModulePath);
        [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_VEM_EffectManager_destroy(IntPtr cppobjptr);
        [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
        private static extern UIntPtr VIS_VEM_EffectManager_numCollectedEffectModule(IntPtr cppobjptr);
        /// <summary>
        /// GUID, name and module-name results come back as raw pointers to wide strings, which the
        /// wrappers read with Marshal.PtrToStringUni. Indexes and counts are size_t-sized on the
        /// native side, so they are declared as UIntPtr.
        /// </summary>
        [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VEM_EffectManager_collectedEffectGUID(IntPtr cppobjptr, UIntPtr size_t_index);
        [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VEM_EffectManager_collectedEffectName(IntPtr cppobjptr, [In] [MarshalAs(UnmanagedType.LPWStr)] string guid);
        [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VEM_EffectManager_collectedEffectModuleName(IntPtr cppobjptr, [In] [MarshalAs(UnmanagedType.LPWStr)] string guid);
        [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
        private static extern UIntPtr VIS_VEM_EffectManager_collectedEffectNumParameter(IntPtr cppobjptr, [In] [MarshalAs(UnmanagedType.LPWStr)] string guid);
        [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_VEM_EffectManager_resetAll(IntPtr cppobjptr);
        /// <summary>
        /// Bool results and arguments are marshalled as a single byte (U1) rather than the default
        /// four-byte BOOL.
        /// </summary>
        [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VEM_EffectManager_isBypassAll(IntPtr cppobjptr);
        [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_VEM_EffectManager_setBypassAll(IntPtr cppobjptr, [MarshalAs(UnmanagedType.U1)] bool isBypass);
        [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VEM_EffectManager_addMasterBlock(IntPtr cppobjptr, IntPtr blockID);
        [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VEM_EffectManager_masterBlock(IntPtr cppobjptr);
        [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
        private static extern UIntPtr VIS_VEM_EffectManager_numTrackBlock(IntPtr cppobjptr);
        [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VEM_EffectManager_addTrackBlock(IntPtr cppobjptr, IntPtr blockID);
        /// <summary>
        /// The order array is passed only as a pointer to its first element, so its element count
        /// travels as the separate size argument.
        /// </summary>
        [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VEM_EffectManager_moveTrackBlock(IntPtr cppobjptr, [In] [MarshalAs(UnmanagedType.LPArray)] IntPtr[] pOrder, int size);
        [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VEM_EffectManager_removeTrackBlock(IntPtr cppobjptr, IntPtr blockID);
        [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VEM_EffectManager_trackBlock(IntPtr cppobjptr, IntPtr blockID);
        [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VEM_EffectManager_trackBlockFrom(IntPtr cppobjptr, UIntPtr size_t_index);
        [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VEM_EffectManager_hasTrackBlock(IntPtr cppobjptr, IntPtr blockID);
        /// <summary>
        /// Tempo entries are marshalled as an array of VEMTempoInfo structs in field order, PosSec
        /// then Tempo, with the count passed separately.
        /// </summary>
        [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VEM_EffectManager_recreateTempoInfo(IntPtr cppobjptr, [In] VEMTempoInfo[] pTempoInfo, int size);
        [DllImport("EffectsManager", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VEM_EffectManager_clearProcessMemory(IntPtr cppobjptr);

        /// <summary>
        /// アンマネージオブジェクトへのアクセスを提供します
        /// </summary>
        public static explicit operator IntPtr(WEffectManager obj)
        {
            // Returns the raw handle held by this wrapper. After Dispose it is IntPtr.Zero, and
            // casting a null reference throws NullReferenceException.
            return obj._cppObjPtr;
        }
        /// <summary>
        /// Native handle. It is non-zero from successful construction until Dispose or the
        /// finalizer destroys it and resets it to zero.
        /// </summary>
        private IntPtr _cppObjPtr = IntPtr.Zero;

        /// <summary>
        /// EFFECT MANAGER の引数ありコンストラクタ
        /// </summary>
        /// <param name="effectModulePath">エフェクトモジュールを探索したいフォルダのパスを指定します</param>
        /// <remarks>エフェクトモジュールとして登録できるのはVOCALOID関連製品のインストールフォルダ名が含まれる Common/VSTPlugin フォルダ以下にあるものだけです</remarks>
        public WEffectManager(string effectModulePath)
        {
            IntPtr ptr = VIS_VEM_EffectManager_create(effectModulePath);
            // A zero handle means creation failed. Throwing here means no constructed wrapper ever
            // holds a zero handle. The finalizer still runs for the partly built object, but
            // Dispose(false) sees zero and does nothing.
            if (ptr == IntPtr.Zero)
            {
                throw new ApplicationException("EffectManagerアンマネージオブジェクトの生成に失敗した");
            }
            _cppObjPtr = ptr;
        }

        public void Dispose()
        {
            Dispose(true);
            // After releasing the handle, finalization is suppressed so the object does not wait
            // on the finalizer queue.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The Dispose and finalizer paths release the handle the same way. The zero check,
        /// together with the reset afterwards, makes repeated calls harmless, so the native object
        /// is destroyed at most once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_cppObjPtr != IntPtr.Zero)
            {
                VIS_VEM_EffectManager_destroy(_cppObjPtr);
                _cppObjPtr = IntPtr.Zero;
            }
        }

        /// <summary>
        /// WEffectManager のデストラクタ
        /// </summary>
        ~WEffectManager()
        {
            // Runs only if Dispose was never called.
            this.Dispose(false);
        }

        /// <summary>
        /// コレクションされたエフェクトモジュール数を取得する
        /// </summary>
        public UInt64 NumCollectedEffectModule
        {
            get
            {
                UIntPtr val = VIS_VEM_EffectManager_numCollectedEffectModule(_cppObjPtr);
                // When pointers are four bytes, the size_t result is read with ToUInt32 and
                // widened; otherwise ToUInt64 is used. Either way the count is returned as a
                // UInt64 on both 32- and 64-bit processes.
                if (UIntPtr.Size == Marshal.SizeOf(typeof(UInt32)))
                {
                    return val.ToUInt32();
                }
                return val.ToUInt64();
            }
        }

        /// <summary>
        /// マスター・エフェクトブロックを取得する
        /// </summary>
        public WMasterEffectBlock MasterBlock
        {
            get
            {
                // A zero pointer maps to null. Otherwise each read wraps the pointer in a new
                // WMasterEffectBlock, so two reads give distinct wrapper objects over the same
                // native block.
                IntPtr ptr = VIS_VEM_EffectManager_masterBlock(_cppObjPtr);
                if (ptr == IntPtr.Zero)
                {
                    return null;
                }
                return new WMasterEffectBlock(ptr);
            }
        }

        /// <summary>
        /// トラック・エフェクトブロックの数を取得する
        /// </summary>
        public UInt64 NumTrackBlock
        {
            get
            {
                UIntPtr val = VIS_VEM_EffectManager_numTrackBlock(_cppObjPtr);
                // Same 32/64-bit size_t widening as NumCollectedEffectModule.
                if (UIntPtr.Size == Marshal.SizeOf(typeof(UInt32)))
                {
                    return val.ToUInt32();
                }
                return val.ToUInt64();
            }
        }

        /// <summary>
        /// すべてのトラックエフェクトブロックを無効にしているかどうかを取得する
        /// </summary>
        public bool IsBypassAll
        {
            get
            {
                return VIS_VEM_EffectManager_isBypassAll(_cppObjPtr);
            }
        }

        /// <summary>
        /// 収集された全エフェクトモジュールのGUIDを取得する
        /// </summary>
        /// <returns></returns>
        public List<string> CollectedEffectGUID()
        {
            List<string> ret = new List<string>();
            // The count is read again from the native side on each iteration, and indexes run from
            // 0 to count minus 1.
            for (UInt64 i = 0; i < NumCollectedEffectModule; ++i)
            {
                string guid = Marshal.PtrToStringUni(VIS_VEM_EffectManager_collectedEffectGUID(_cppObjPtr, (UIntPtr)i));
                // GUIDs that are null (from a zero pointer) or empty are dropped, so the list can
                // be shorter than NumCollectedEffectModule and list positions need not match
                // native indexes. For example, a count of 3 where index 1 is empty gives a
                // two-element list holding the GUIDs from indexes 0 and 2.
                if (!String.IsNullOrEmpty(guid))
                {
                    ret.Add(guid);
                }
            }
            return ret;
        }

        /// <summary>
        /// エフェクトモジュールエフェクトGUIDに対応するエフェクトの名称を取得する
        /// </summary>
        /// <param name="guid">エフェクトGUID</param>
        public string CollectedEffectName(string guid)
        {
            // PtrToStringUni returns null for a zero pointer, so a zero native result comes back
            // as null.
            return Marshal.PtrToStringUni(VIS_VEM_EffectManager_collectedEffectName(_cppObjPtr, guid));
        }

        /// <summary>
        /// エフェクトGUIDに対応するエフェクトモジュール名を取得する
        /// </summary>
        /// <param name="guid">エフェクトGUID</param>
        public string CollectedEffectModuleName(string guid)
        {
            return Marshal.PtrToStringUni(VIS_VEM_EffectManager_collectedEffectModuleName(_cppObjPtr, guid));
        }

        /// <summary>
        /// エフェクトGUIDから、エフェクト・パラメータ数を取得する
        /// </summary>
        /// <param name="guid"></param>
        public UInt64 CollectedEffectNumParameter(string guid)
        {
            UIntPtr val = VIS_VEM_EffectManager_collectedEffectNumParameter(_cppObjPtr, guid);
            // Same 32/64-bit size_t widening as NumCollectedEffectModule.
            if (UIntPtr.Size == Marshal.SizeOf(typeof(UInt32)))
            {
                return val.ToUInt32();
            }
            return val.ToUInt64();
        }

        /// <summary>
        /// 状態をリセットして初期化する
        /// </summary>
        public void ResetAll()
        {
            VIS_VEM_EffectManager_resetAll(_cppObjPtr);
        }

        /// <summary>
        /// すべてのトラック・エフェクトブロックを「有効/ 無効」に設定する
        /// </summary>
        /// <param name="isBypass"></param>
        public void SetBypassAll(bool isBypass)
        {
            VIS_VEM_EffectManager_setBypassAll(_cppObjPtr, isBypass);
        }

        /// <summary>
        /// マスター・エフェクトブロックを新規に作成する
        /// </summary>
        /// <returns>作成したエフェクトブロック</returns>
        public WMasterEffectBlock AddMasterBlock(IntPtr blockID)
        {
            // SetEffectBlock passes the sequence's native pointer as blockID. A zero result from
            // the native side yields null.
            IntPtr ptr = VIS_VEM_EffectManager_addMasterBlock(_cppObjPtr, blockID);
            if (ptr == IntPtr.Zero)
            {
                return null;
            }
            return new WMasterEffectBlock(ptr);
        }

        /// <summary>
        /// トラック・エフェクトブロックを新規に作成する
        /// </summary>
        /// <returns>作成したエフェクトブロック</returns>
        public WTrackEffectBlock AddTrackBlock(IntPtr blockID)
        {
            // The track block is keyed by blockID, which the track overload fills with the track's
            // native pointer. TrackBlock, HasTrackBlock and RemoveTrackBlock look the block up by
            // that same value.
            IntPtr ptr = VIS_VEM_EffectManager_addTrackBlock(_cppObjPtr, blockID);
            if (ptr == IntPtr.Zero)
            {
                return null;
            }
            return new WTrackEffectBlock(ptr);
        }

        /// <summary>
        /// トラック・エフェクトブロックの順序を指定順に並び替える
        /// </summary>
        /// <param name="order">変更後の順序</param>
        /// <returns>操作に失敗した場合は false</returns>
        public bool MoveTrackBlock(IntPtr[] order)
        {
            // A null array throws NullReferenceException here. The length is passed alongside the
            // array because the native side receives only a pointer.
            int size = order.Length;
            return VIS_VEM_EffectManager_moveTrackBlock(_cppObjPtr, order, size);
        }

        /// <summary>
        /// トラック・エフェクトブロックを削除する
        /// </summary>
        /// <param name="blockID">トラック・エフェクトブロック</param>
        /// <returns>削除に失敗した場合は false</returns>
        public bool RemoveTrackBlock(IntPtr blockID)
        {
            return VIS_VEM_EffectManager_removeTrackBlock(_cppObjPtr, blockID);
        }

        /// <summary>
        /// トラック・エフェクトブロックを取得する
        /// </summary>
        /// <param name="blockID">トラック・エフェクトブロック</param>
        public WTrackEffectBlock TrackBlock(IntPtr blockID)
        {
            IntPtr ptr = VIS_VEM_EffectManager_trackBlock(_cppObjPtr, blockID);
            if (ptr == IntPtr.Zero)
            {
                return null;
            }
            return new WTrackEffectBlock(ptr);
        }

        /// <summary>
        /// トラック・エフェクトブロックを、指定位置から取得する
        /// </summary>
        public WTrackEffectBlock TrackBlockFrom(ulong index)
        {
            // index is a position in the manager's track-block list, from 0 to NumTrackBlock minus
            // 1, converted to size_t. A zero result maps to null.
            IntPtr ptr = VIS_VEM_EffectManager_trackBlockFrom(_cppObjPtr, (UIntPtr)index);
            if (ptr == IntPtr.Zero)
            {
                return null;
            }
            return new WTrackEffectBlock(ptr);
        }

        /// <summary>
        /// トラック・エフェクトブロックが存在するかどうかを調査する
        /// </summary>
        /// <param name="blockID">トラック・エフェクトブロック</param>
        /// <returns>渡されたブロックが EFFECT MANAGER 上のトラックブロックなら true</returns>
        public bool HasTrackBlock(IntPtr blockID)
        {
            return VIS_VEM_EffectManager_hasTrackBlock(_cppObjPtr, blockID);
        }

        /// <summary>
        /// テンポ情報を再構築する
        /// </summary>
        public bool RecreateTempoInfo([In] VEMTempoInfo[] pTempoInfo)
        {
            // A null array throws NullReferenceException. The sequence overload always builds an
            // array with at least one entry.
            int size = pTempoInfo.Length;
            return VIS_VEM_EffectManager_recreateTempoInfo(_cppObjPtr, pTempoInfo, size);
        }

        /// <summary>
        /// メモリの空き領域にある、使われていないメモリから順に、
        /// プロセスに割り当てられている物理メモリを解放する
        /// </summary>
        public void ClearProcessMemory()
        {
            VIS_VEM_EffectManager_clearProcessMemory(_cppObjPtr);
        }

        /// <summary>
        /// トラック効果ブロックを新規に作成する
        /// </summary>
        /// <param name="track">効果ブロックに対応するトラック</param>
        /// <returns>作成したエフェクトブロック</returns>
        public WTrackEffectBlock AddTrackBlock(VSM.WIVSMTrack track)
        {
            // A null track returns null before any native call; otherwise the track's own pointer
            // becomes the block ID.
            if (track == null)
            {
                return null;
            }
            return AddTrackBlock((IntPtr)track);
        }

        /// <summary>
        /// VOCALOID アプリケーションのシーケンスに従って、すべてのトラック ブロックの順序を並び替える
        /// </summary>
        /// <param name="sequence">VOCALOID アプリケーションで使われているシーケンスへの ポインタを指定します。</param>
        /// <returns>操作に失敗した場合は false</returns>
        public bool MoveTrackBlock(VSM.WIVSMSequence sequence)
        {
            if (sequence == null)
            {
                return false;
            }
            // The new order lists each track's pointer in the sequence's enumeration order, which
            // are the same IDs AddTrackBlock(track) registered. For example, tracks A, B, C give
            // the pointers of A, B and C in that order.
            IntPtr[] order = sequence.Tracks.Select(t => (IntPtr)t).ToArray();
            return MoveTrackBlock(order);
        }

        /// <summary>
        /// トラック効果ブロックを削除する
        /// </summary>
        /// <param name="track">効果ブロックに対応するトラック</param>
        /// <returns>削除に失敗した場合は false</returns>
        public bool RemoveTrackBlock(VSM.WIVSMTrack track)
        {
            if (track == null)
            {
                return false;
            }
            return RemoveTrackBlock((IntPtr)track);
        }

        /// <summary>
        /// パート効果ブロックを新規に作成する
        /// </summary>
        /// <param name="part">効果ブロックに対応するパート</param>
        /// <returns>作成したエフェクトブロック</returns>
        public WPartEffectBlock AddPartBlock(VSM.WIVSMPart part)
        {
            if (part == null)
            {
                return null;
            }
            // Begin time and duration are both requested with 0.0 as the start time. The part
            // block is added under the part's pointer inside the block of the part's parent track,
            // so a missing track block gives null.
            double startTimeSec = 0.0;
            double partBeginTime = part.GetBeginTime(startTimeSec);
            double partDuration = part.GetDurationTime(startTimeSec);
            return TrackBlockOf(part)?.AddPartBlock((IntPtr)part, partBeginTime, partDuration);
        }

        /// <summary>
        /// パート効果ブロックのサイズを更新する
        /// </summary>
        /// <param name="part">効果ブロックに対応するパート</param>
        /// <returns>操作に失敗した場合は false</returns>
        public bool ResizePartBlock(VSM.WIVSMPart part)
        {
            if (part == null)
            {
                return false;
            }
            double startTimeSec = 0.0;
            double partBeginTime = part.GetBeginTime(startTimeSec);
            double partDuration = part.GetDurationTime(startTimeSec);
            // Uses the same timing as AddPartBlock, and ?? false turns a missing track block into
            // a failure result.
            return TrackBlockOf(part)?.ResizePartBlock((IntPtr)part, partBeginTime, partDuration) ?? false;
        }

        /// <summary>
        /// パート効果ブロックを削除する
        /// </summary>
        /// <param name="part">効果ブロックに対応するパート</param>
        /// <returns>削除に失敗した場合は false</returns>
        public bool RemovePartBlock(VSM.WIVSMPart part)
        {
            if (part == null)
            {
                return false;
            }
            // Looks in the parent track's block, which is the same block TrackBlockOf(part) would
            // find.
            return TrackBlockOf(part.Parent)?.RemovePartBlock((IntPtr)part) ?? false;
        }

        /// <summary>
        /// パート効果ブロックを移動する
        /// </summary>
        /// <param name="part">効果ブロックに対応するパート</param>
        /// <returns>操作に失敗した場合は false</returns>
        public bool MovePartBlock(VSM.WIVSMPart part)
        {
            VSM.WIVSMTrack track = part?.Parent;
            VSM.WIVSMSequence seq = track?.Sequence;
            // The sequence is non-null only if the part and its parent track are, so this single
            // check also rejects a null part.
            if (seq == null)
            {
                return false;
            }
            // index is the position of the part's current track in the sequence. The scan below
            // compares it with positions in the manager's track-block list, so the two orders are
            // expected to line up, as MoveTrackBlock(sequence) arranges.
            UInt64 index = seq.IndexOf(track);
            WTrackEffectBlock tempEffBlock = null;
            IntPtr trackPtr = (IntPtr)part;
            for (UInt64 i = 0; i < NumTrackBlock; ++i)
            {
                WTrackEffectBlock effBlock = TrackBlockFrom(i);
                // Picks the first track block, other than the one at index, that still holds a
                // block for this part, asked with the part's pointer. That block is the track the
                // part is leaving. For example, moving a part from track 0 to track 2 gives index
                // 2; block 0 reports the part, so block 0 becomes the source.
                if (effBlock?.HasPartBlock(trackPtr) == true && i != index && tempEffBlock == null)
                {
                    tempEffBlock = effBlock;
                    break;
                }
            }
            if (tempEffBlock == null)
            {
                // When no other block holds the part, the block at the part's own track position
                // is used, so a move within one track still reaches the native side.
                tempEffBlock = TrackBlockFrom(index);
            }
            double startTimeSec = 0.0;
            double partBeginTime = part.GetBeginTime(startTimeSec);
            // The chosen block receives the destination track pointer, the part pointer and the
            // new begin time (computed with start time 0.0). A null block gives false.
            return tempEffBlock?.MovePartBlock((IntPtr)track, (IntPtr)part, partBeginTime) ?? false;
        }

        /// <summary>
        /// トラック効果ブロックを取得する
        /// </summary>
        /// <param name="track">効果ブロックに対応するトラック</param>
        public WTrackEffectBlock TrackBlockOf(VSM.WIVSMTrack track)
        {
            if (track == null)
            {
                return null;
            }
            // The track's native pointer is the block ID under which its block was added.
            return TrackBlock((IntPtr)track);
        }

        /// <summary>
        /// トラック効果ブロックを取得する
        /// </summary>
        /// <param name="part">トラックに含まれるパート</param>
        public WTrackEffectBlock TrackBlockOf(VSM.WIVSMPart part)
        {
            // A null part, or a part without a parent, resolves to null through the track
            // overload's null check.
            return TrackBlockOf(part?.Parent);
        }

        /// <summary>
        /// パート効果ブロックを取得する
        /// </summary>
        /// <param name="part">効果ブロックに対応するパート</param>
        public WPartEffectBlock PartBlockOf(VSM.WIVSMPart part)
        {
            WTrackEffectBlock trackEffectBlock = TrackBlockOf(part);
            if (trackEffectBlock == null)
            {
                return null;
            }
            // Part blocks live inside their track's block and are keyed by the part pointer.
            return trackEffectBlock.PartBlock((IntPtr)part);
        }

        /// <summary>
        /// 効果ブロックを取得する
        /// </summary>
        /// <param name="Object">一致する効果ブロックを探すVOCALOID オブジェクト</param>
        /// <returns>一致する効果ブロック (見つからない場合は null)</returns>
        public WEffectBlock EffectBlockOf(object Object)
        {
            if (Object == null)
            {
                return null;
            }
            WEffectBlock effectBlock = null;
            // Dispatches on runtime type. A sequence maps to the master block, which is read
            // without any ID; a track maps to its track block; a part maps to its part block. Any
            // other object gives null.
            if (Object is VSM.WIVSMSequence)
            {
                effectBlock = this.MasterBlock;
            }
            else if (Object is VSM.WIVSMTrack)
            {
                effectBlock = TrackBlockOf(Object as VSM.WIVSMTrack);
            }
            else if (Object is VSM.WIVSMPart)
            {
                effectBlock = PartBlockOf(Object as VSM.WIVSMPart);
            }
            return effectBlock;
        }

        /// <summary>
        /// 効果ブロックを取得する
        /// </summary>
        /// <param name="vsmAudioEffect">一致する効果ブロックを探すオーディオエフェクト</param>
        /// <returns>一致する効果ブロック (見つからない場合は null)</returns>
        public WEffectBlock EffectBlockOf(VSM.WIVSMAudioEffect vsmAudioEffect)
        {
            // An audio effect's Parent is its VSM effect manager, whose Parent is the owning
            // sequence, track or part. That owner is passed to the object overload. A null effect
            // or manager gives null.
            var effManager = vsmAudioEffect?.Parent;
            if (effManager == null)
            {
                return null;
            }
            return EffectBlockOf(effManager.Parent);
        }

        /// <summary>
        /// 効果ブロックを作成する、あるいは作成済みの効果ブロックを取得する
        /// </summary>
        /// <param name="Object">効果ブロック作成に使うVOCALOID オブジェクト</param>
        /// <returns>新たに作成された、あるいは作成済みの効果ブロック</returns>
        public WEffectBlock SetEffectBlock(object Object)
        {
            if (Object == null)
            {
                return null;
            }
            WEffectBlock effectBlock = EffectBlockOf(Object);
            // Looks up first and creates only if missing, so repeated calls for the same object
            // return the existing block instead of adding another. A part's block can be created
            // only once its parent track has a block, since AddPartBlock returns null otherwise.
            // Unsupported types return null.
            if (effectBlock == null)
            {
                if (Object is VSM.WIVSMSequence)
                {
                    // VEManager マスター効果ブロック作成する場合
                    // WIVSMSequence のポインタを引数に作成する
                    effectBlock = this.AddMasterBlock((IntPtr)(Object as VSM.WIVSMSequence));
                }
                else if (Object is VSM.WIVSMTrack)
                {
                    // VEManager トラック効果ブロックを作成する場合
                    // WIVSMTrack をダウンキャストした型を引数に作成する
                    effectBlock = AddTrackBlock(Object as VSM.WIVSMTrack);
                }
                else if (Object is VSM.WIVSMPart)
                {
                    // VEManager パート効果ブロックを作成する場合
                    // WIVSMPart をダウンキャストした型を引数に作成する
                    effectBlock = AddPartBlock(Object as VSM.WIVSMPart);
                }
            }
            return effectBlock;
        }

        /// <summary>
        /// 既存のオーディオ効果と、適切な効果ブロックの同期をとる
        /// </summary>
        /// <param name="vsmAudioEffect">同期するオーディオエフェクト</param>
        public bool SynchronizeAudioEffect(VSM.WIVSMAudioEffect vsmAudioEffect)
        {
            // Copies the VSM effect's state into the block's effect with the same Id. The
            // controller must already exist, because this overload loads nothing.
            WEffectBlock effBlock = EffectBlockOf(vsmAudioEffect);
            if (effBlock == null)
            {
                return false;
            }
            string Id = vsmAudioEffect?.Id;
            if (String.IsNullOrEmpty(Id))
            {
                return false;
            }
            WEffectController effCtrl = effBlock.EffectController(Id);
            if (effCtrl == null)
            {
                return false;
            }
            bool isBypassed = vsmAudioEffect.IsBypassed;
            // Bypass is written only when it differs from the block's value, and a failed write
            // aborts with false.
            if (isBypassed != effBlock.GetBypass(Id) && !effBlock.SetBypass(Id, isBypassed))
            {
                return false;
            }
            ulong numValue = vsmAudioEffect.NumValue;
            // Each value is matched to a block parameter by name. Processing stops at the first
            // failure and leaves values already written in place. For example, with three values
            // and an empty second name, the first value is synced and false is returned.
            for (ulong i = 0; i < numValue; ++i)
            {
                VSM.WIVSMEffectValue value = vsmAudioEffect.GetValueByIndex(i);
                string name = value?.Name;
                if (String.IsNullOrEmpty(name))
                {
                    return false;
                }
                float paramValue = effBlock.GetParameterValue(Id, name);
                // Single.MinValue from GetParameterValue is treated as a failed lookup and aborts
                // the sync.
                if (paramValue == Single.MinValue)
                {
                    return false;
                }
                float rawFloat = value.RawFloat;
                // RawFloat is compared exactly with the block's current value and written only
                // when the two differ.
                if (rawFloat != paramValue && !effBlock.SetParameterValue(Id, name, rawFloat))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 既存のVOCALOID オブジェクトと、適切な効果ブロックの同期をとる
        /// </summary>
        /// <param name="vsmObject">同期するVOCALOID オブジェクト</param>
        public bool SynchronizeAudioEffect(object vsmObject)
        {
            // Gets or creates the block for the object, so this overload also builds missing
            // master, track and part blocks.
            WEffectBlock effBlock = SetEffectBlock(vsmObject);
            if (effBlock == null)
            {
                return false;
            }
            VSM.WIVSMEffectManager effManager = null;
            // The VSM effect manager is read from the object as the type matching the block's
            // kind. SetEffectBlock chose that kind from the same object's type, and a null
            // EffectManager returns false.
            switch (effBlock.EffectBlockType)
            {
                case WEffectBlock.VEMEffectBlockType.Master:
                    effManager = (vsmObject as VSM.WIVSMSequence)?.EffectManager;
                    break;
                case WEffectBlock.VEMEffectBlockType.Track:
                    effManager = (vsmObject as VSM.WIVSMTrack)?.EffectManager;
                    break;
                case WEffectBlock.VEMEffectBlockType.Part:
                    effManager = (vsmObject as VSM.WIVSMPart)?.EffectManager;
                    break;
            }
            if (effManager == null)
            {
                return false;
            }
            ulong numAudioEffect = effManager.NumAudioEffect;
            // Fewer VSM effects than block effects counts as a mismatch, and false is returned
            // before anything is loaded.
            if (numAudioEffect < effBlock.NumEffect)
            {
                // まだ同期をとっていない効果ブロック効果があるので、不一致
                return false;
            }
            for (ulong i = 0; i < numAudioEffect; ++i)
            {
                VSM.WIVSMAudioEffect audioEffect = effManager.GetAudioEffect(i);
                string Id = audioEffect?.Id;
                if (String.IsNullOrEmpty(Id))
                {
                    return false;
                }
                // 仮想効果の場合は、おそらく効果ブロック側に無いはずの効果なので、追加を試みない
                if (!WEffectController.IsVirtualEffect(Id) && effBlock.EffectController(Id) == null)
                {
                    if (effBlock.AddLoadEffect(Id) == null)
                    {
                        return false;
                    }
                    // The argument's static type is WIVSMAudioEffect, so overload resolution calls
                    // the audio-effect version, not this method.
                    if (!SynchronizeAudioEffect(audioEffect))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// シーケンスに存在しているすべてのテンポから、
        /// テンポ変化の位置（秒）と BPM 値から構成されているテンポ情報（配列）を作成し、
        /// それを使って、テンポ情報を再構築する
        /// </summary>
        /// <param name="sequence">VOCALOID アプリケーションで使われているシーケンスへの ポインタを指定します。</param>
        public bool RecreateTempoInfo(VSM.WIVSMSequence sequence)
        {
            if (sequence == null)
            {
                return false;
            }
            VEMTempoInfo[] tempoInfo = null;
            // With the global tempo enabled, the whole sequence gets a single entry at 0 s
            // carrying the global tempo value; otherwise the tempo list is converted.
            if (!sequence.GlobalTempo.IsEnabled)
            {
                ulong numTempos = sequence.NumTempos;
                // Zero tempos still produce one entry at 0 s with the default tempo, so the native
                // rebuild always receives at least one entry.
                if (numTempos < 1)
                {
                    // 万が一、Sequence::numTempo() が 0 でも小細工して、必ずテンポ情報が含まれるようにしておく
                    tempoInfo = new VEMTempoInfo[1];
                    tempoInfo[0].PosSec = 0;
                    tempoInfo[0].Tempo = sequence.GetDefaultTempoValue();
                }
                else
                {
                    tempoInfo = new VEMTempoInfo[numTempos];
                    for (ulong i = 0; i < numTempos; ++i)
                    {
                        VSM.WIVSMTempo tempo = sequence.GetTempo(i);
                        if (tempo == null)
                        {
                            // A missing tempo returns false without calling the native rebuild.
                            return false;
                        }
                        double zeroMillisec = 0.0;
                        // The position is the time in milliseconds from tick zero to the tempo's
                        // tick, converted to seconds. For example, a tempo whose tick falls at
                        // 1500 ms gives PosSec 1.5. RelPosition is cast to int before becoming a
                        // VSMAbsTick.
                        tempoInfo[i].PosSec = ((sequence.GetMillisecFromTick(VSM.VSMAbsTick.Zero, (VSM.VSMAbsTick)(int)tempo.RelPosition) - zeroMillisec) / 1000.0);
                        tempoInfo[i].Tempo = tempo.Value;
                    }
                }
            }
            else
            {
                tempoInfo = new VEMTempoInfo[1];
                tempoInfo[0].PosSec = 0;
                tempoInfo[0].Tempo = sequence.GlobalTempo.Value;
            }
            return RecreateTempoInfo(tempoInfo);
        }

        /// <summary>
        /// A struct holding a position in seconds and an integer tempo, laid out sequentially for
        /// marshalling and sent as an array to the native rebuild.
        /// </summary>
        public struct VEMTempoInfo
        {
            public double PosSec;
            public int Tempo;
            public VEMTempoInfo(double posSec, int tempo)
            {
                PosSec = posSec;
                Tempo = tempo;
            }
        }
    }

}
