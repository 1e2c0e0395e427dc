/*
 * Wraps a native audio part from the "vmm" library as a read-only object that can find its parent
 * clip and its audio effects. Each member passes the inherited _cppObjPtr to one exported C
 * function. A zero native pointer becomes a C# null, and any other result is wrapped in a new
 * object. The file path and effect count come from AudioPartBase.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM
{
    public class AudioPart : AudioPartBase
    {
        #region native interface

        /// <summary>
        /// Each entry point is resolved by name in the "vmm" native library with the cdecl
        /// convention, and each takes the part's native pointer as its first argument.
        /// </summary>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VMM_AudioPart_parent(IntPtr part);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VMM_AudioPart_audioEffect(IntPtr part, UIntPtr index);

        /// <summary>
        /// U1 makes the runtime read the return as a one-byte native bool rather than the default
        /// four-byte BOOL.
        /// </summary>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern Boolean VIS_VMM_AudioPart_hasAudioEffect(IntPtr part, IntPtr audioEffect);

        #endregion

        internal AudioPart(IntPtr pPart)
            : base(pPart)
        {
        }

        public AudioPart(AudioPart part)
            : base(part)
        {
        }

        /// <summary>
        /// AudioPartの親クリップを取得します。
        /// </summary>
        /// <returns>親クリップ、親クリップが存在しない場合はnull</returns>
        public Clip Parent
        {
            get
            {
                var pClip = VIS_VMM_AudioPart_parent(_cppObjPtr);
                // A new Clip wrapper is made on every read, so two reads give two different C#
                // objects.
                return pClip == IntPtr.Zero ? null : new Clip(pClip);
            }
        }

        /// <summary>
        /// AudioPartに含まれるAudioEffectのポインタを、指定されたインデックスより取得します。
        /// ※ AudioEffectの総数は NumAudioEffects で取得できます。
        /// </summary>
        /// <param name="index">取得したいAudioEffectのインデックス</param>
        /// <returns>AudioEffectオブジェクト、指定位置にAudioEffectが存在しない場合はnull</returns>
        public AudioEffect GetAudioEffect(ulong index)
        {
            var ptr = VIS_VMM_AudioPart_audioEffect(_cppObjPtr, (UIntPtr)index);
            return ptr == IntPtr.Zero ? null : new AudioEffect(ptr);
        }

        /// <summary>
        /// AudioPartが含むAudioEffectであるかを判定します。
        /// GetAudioEffect と合わせて用いる事により、AudioPartに含まれるAudioEffectリストを走査する際に、
        /// インデックス値を把握する必要なく、単にnullか否かで走査を完了判定することが可能になります。
        /// </summary>
        /// <param name="audioEffect">AudioEffectオブジェクト</param>
        /// <returns>判定結果 - true:AudioPartが含む、false:AudioPartが含まない</returns>
        public Boolean HasAudioEffect(AudioEffect audioEffect)
        {
            // The cast relies on an explicit conversion defined on the wrapper type. Membership is
            // decided by the native function, not by comparing C# references.
            return VIS_VMM_AudioPart_hasAudioEffect(_cppObjPtr, (IntPtr)audioEffect);
        }
    }
}
