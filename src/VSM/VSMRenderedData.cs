/*
 * Wraps a native rendered-data object that holds a start offset and a number of paired wave and
 * score entries. The constructor creates the native object and, when given a source pointer, loads
 * that pointer into it through setParameter; the properties then query it. Waves and Scores each
 * build NumData new managed wrappers, hand their native handles to the native side to be filled,
 * and return them to the caller. Dispose and the finalizer share a zero check on the handle, so
 * the native object is destroyed only once.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM
{
    /// <summary>
    /// 音声データ、スコアデータ
    /// </summary>
    public class VSMRenderedData : IDisposable
    {
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_VSMRenderedDataWrap_create();
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_VSM_VSMRenderedDataWrap_destroy(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt64 VIS_VSM_VSMRenderedDataWrap_frameStart(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern UIntPtr VIS_VSM_VSMRenderedDataWrap_numData(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_VSM_VSMRenderedDataWrap_waves(IntPtr cppobjptr, [Out] IntPtr[] pWaves);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_VSM_VSMRenderedDataWrap_scores(IntPtr cppobjptr, [Out] IntPtr[] pScores);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_VSM_VSMRenderedDataWrap_setParameter(IntPtr cppobjptr, IntPtr pRenderedData);

        /// <summary>
        /// アンマネージオブジェクトへの参照
        /// </summary>
        public static explicit operator IntPtr(VSMRenderedData obj)
        {
            return obj._cppObjPtr;
        }
        /// <summary>
        /// Zero means the object was never created or is already destroyed; Dispose and the
        /// finalizer both test for it before destroying.
        /// </summary>
        private IntPtr _cppObjPtr = IntPtr.Zero;

        /// <summary>
        /// パラメータ付きコンストラクタ
        /// </summary>
        /// <param name="pRenderedData">レンダリングデータ</param>
        public VSMRenderedData(IntPtr pRenderedData)
        {
            _cppObjPtr = VIS_VSM_VSMRenderedDataWrap_create();

            // A zero source pointer skips the copy, so the object is created but not loaded from
            // any source.
            if (_cppObjPtr != IntPtr.Zero && pRenderedData != IntPtr.Zero)
            {
                VIS_VSM_VSMRenderedDataWrap_setParameter(_cppObjPtr, pRenderedData);
            }
        }

        /// <summary>
        /// デストラクタ(IDisposable実装)
        /// </summary>
        public void Dispose()
        {
            if (_cppObjPtr != IntPtr.Zero)
            {
                VIS_VSM_VSMRenderedDataWrap_destroy(_cppObjPtr);
                _cppObjPtr = IntPtr.Zero;
                // Suppressed only when something was actually destroyed, so a second Dispose call
                // does nothing.
                GC.SuppressFinalize(this);
            }
        }
        /// <summary>
        /// デストラクタ
        /// </summary>
        ~VSMRenderedData()
        {
            if (_cppObjPtr != IntPtr.Zero)
            {
                VIS_VSM_VSMRenderedDataWrap_destroy(_cppObjPtr);
                _cppObjPtr = IntPtr.Zero;
            }
        }


        /// <summary>
        /// 音声サンプルを先頭から出力時の先頭サンプルからのオフセット
        /// </summary>
        public ulong FrameStart
        {
            // Read from the native object on each access and never cached.
            get { return VIS_VSM_VSMRenderedDataWrap_frameStart(_cppObjPtr); }
        }

        /// <summary>
        /// スコアデータ・波形データの個数
        /// </summary>
        public ulong NumData
        {
            get
            {
                var a = VIS_VSM_VSMRenderedDataWrap_numData(_cppObjPtr);
                // The native count is pointer-sized, so its width follows the process: a 32-bit
                // process reads ToUInt32 and widens it to ulong, and a 64-bit process reads
                // ToUInt64.
                if (UIntPtr.Size == 4)
                {
                    return a.ToUInt32();
                }
                else
                {
                    return a.ToUInt64();
                }
            }
        }

        /// <summary>
        /// 波形データ一覧
        /// </summary>
        public VSMRenderedWaveData[] Waves
        {
            get
            {
                // An empty result gives null rather than an empty array, so callers must check for
                // null.
                if (NumData == 0) return null;
                var arr = new IntPtr[NumData];
                // Each element creates its own native wave object; for a NumData of 3 there are
                // three wrappers, and their handles fill arr[0] to arr[2].
                var results = Enumerable.Range(0, (int)NumData)
                    .Select(_ => new VSMRenderedWaveData()).ToArray();
                for (int i = 0; i < results.Length; i++)
                {
                    arr[i] = (IntPtr)results[i];
                }
                // The native side writes into the objects behind the passed handles; each returned
                // wrapper releases its own object in its Dispose or finalizer.
                VIS_VSM_VSMRenderedDataWrap_waves(_cppObjPtr, arr);
                return results;
            }
        }

        /// <summary>
        /// スコアデータ一覧
        /// </summary>
        public VSMRenderedScoreData[] Scores
        {
            get
            {
                // Uses the same null-on-empty rule and handle-array scheme as Waves, but with
                // score wrappers and the scores call.
                if (NumData == 0) return null;
                var arr = new IntPtr[NumData];
                var results = Enumerable.Range(0, (int)NumData)
                    .Select(_ => new VSMRenderedScoreData()).ToArray();
                for (int i = 0; i < results.Length; i++) {
                    arr[i] = (IntPtr)results[i];
                }
                VIS_VSM_VSMRenderedDataWrap_scores(_cppObjPtr, arr);
                return results;
            }
        }

    }
}
