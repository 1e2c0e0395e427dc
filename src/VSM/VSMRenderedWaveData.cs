/*
 * Wraps a native wave object that holds a count and a block of 16-bit samples. Reading WaveSamples
 * asks for the count, allocates a short array of that length and lets the native side fill it.
 * Writing sends the length first and then the samples. The internal constructor creates the
 * handle, and it is destroyed once, through Dispose or the finalizer.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM
{
    /// <summary>
    /// 波形データ管理
    /// </summary>
    public class VSMRenderedWaveData : IDisposable
    {
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_VSMRenderedWaveDataWrap_create();
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_VSM_VSMRenderedWaveDataWrap_destroy(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_VSMRenderedWaveDataWrap_numData(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_VSM_VSMRenderedWaveDataWrap_setNumData(IntPtr cppobjptr, UIntPtr numData);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_VSM_VSMRenderedWaveDataWrap_waveData(IntPtr cppobjptr, [Out] short[] waveData);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_VSM_VSMRenderedWaveDataWrap_setWaveData(IntPtr cppobjptr, [In] short[] waveData);

        /// <summary>
        /// アンマネージオブジェクトへの参照
        /// </summary>
        public static explicit operator IntPtr(VSMRenderedWaveData obj)
        {
            return obj._cppObjPtr;
        }
        /// <summary>
        /// Handle to the native wave object; it is zero after Dispose.
        /// </summary>
        private IntPtr _cppObjPtr = IntPtr.Zero;

        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        internal VSMRenderedWaveData()
        {
            // Internal, so instances come from this assembly; for example, VSMRenderedData.Waves
            // creates them and passes this handle on to be filled.
            _cppObjPtr = VIS_VSM_VSMRenderedWaveDataWrap_create();
        }

        /// <summary>
        /// デストラクタ(IDisposable実装)
        /// </summary>
        public void Dispose()
        {
            VIS_VSM_VSMRenderedWaveDataWrap_destroy(_cppObjPtr);
            _cppObjPtr = IntPtr.Zero;
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// デストラクタ
        /// </summary>
        ~VSMRenderedWaveData()
        {
            VIS_VSM_VSMRenderedWaveDataWrap_destroy(_cppObjPtr);
            _cppObjPtr = IntPtr.Zero;
        }

        /// <summary>
        /// 音声サンプル
        /// </summary>
        public short[] WaveSamples
        {
            get
            {
                // The count comes back pointer-sized; a 64-bit process reads it as a long and
                // narrows it to int, so 44100 samples give a 44100-element array.
                var numData = VIS_VSM_VSMRenderedWaveDataWrap_numData(_cppObjPtr);
                var wave = new short[IntPtr.Size == 4 ? numData.ToInt32() : (int)numData.ToInt64()];        // Create an empty array.
                // The native side writes the samples into the managed array, which already has the
                // length that was reported.
                VIS_VSM_VSMRenderedWaveDataWrap_waveData(_cppObjPtr, wave);
                return wave;
            }
            set
            {
                // The count is sent first because the sample call passes only the array; for a
                // 1000-element array, 1000 is set and then the data follows.
                VIS_VSM_VSMRenderedWaveDataWrap_setNumData(_cppObjPtr,
                    (UIntPtr)(UInt64)value.Length);
                VIS_VSM_VSMRenderedWaveDataWrap_setWaveData(_cppObjPtr, value);
            }
        }
    }
}
