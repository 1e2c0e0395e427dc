/*
 * Supplies the read accessors shared by AudioPart and MutableAudioPart: the sound file path, the
 * audio effect count and two obsolete region bounds. Each getter calls one native function with
 * the inherited _cppObjPtr. It then converts the raw result, either a UTF-16 string pointer or a
 * size_t count, into a managed value.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM
{
    public class AudioPartBase : PartBase
    {
        #region native interface

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VMM_AudioPartBase_wavFilePath(IntPtr part);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 VIS_VMM_AudioPartBase_begin(IntPtr part);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 VIS_VMM_AudioPartBase_end(IntPtr part);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern Boolean VIS_VMM_AudioPartBase_numAudioEffects(IntPtr part, out UIntPtr numAudioEffects);

        #endregion

        internal AudioPartBase(IntPtr pPart)
            : base(pPart)
        {
        }

        public AudioPartBase(AudioPartBase part)
            : base(part)
        {
        }

        /// <summary>
        /// AudioPartの音声ファイルパスを取得します。
        /// </summary>
        public String WavFilePath
        {
            get
            {
                // PtrToStringUni copies the UTF-16 text up to its terminator and gives null for a
                // zero pointer. The native buffer is not released here.
                return Marshal.PtrToStringUni(VIS_VMM_AudioPartBase_wavFilePath(_cppObjPtr));
            }
        }

        /// <summary>
        /// 音声ファイルの再生開始位置（ミリ秒単位）を取得する。
        /// </summary>
        [Obsolete("本メソッドは廃止予定のため, 使用しない事.", true)]
        public Int32 Begin
        {
            // Obsolete with error set to true turns any source reference to Begin or End into a
            // compile error.
            get
            {
                return VIS_VMM_AudioPartBase_begin(_cppObjPtr);
            }
        }

        /// <summary>
        /// 音声ファイルの再生終了位置（ミリ秒単位）を取得する。
        /// </summary>
        [Obsolete("本メソッドは廃止予定のため, 使用しない事.", true)]
        public Int32 End
        {
            get
            {
                return VIS_VMM_AudioPartBase_end(_cppObjPtr);
            }
        }

        /// <summary>
        /// AudioPartが含むAudioEffectの総数を取得します。
        /// </summary>
        public UInt64 NumAudioEffects
        {
            get
            {
                UIntPtr size = UIntPtr.Zero;
                // When the native call returns false, the getter reports 0, which is the same as a
                // part with no effects, so a caller cannot tell the two apart.
                if (!VIS_VMM_AudioPartBase_numAudioEffects(_cppObjPtr, out size))
                {
                    return 0;
                }

                // Each branch picks the accessor that matches the pointer width, and both results
                // widen to UInt64. For example, a native count of 3 reads as 3 in a 32-bit or a
                // 64-bit process.
                return (UIntPtr.Size == 4) ? size.ToUInt32() : size.ToUInt64();
            }
        }
    }
}
