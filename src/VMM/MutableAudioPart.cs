/*
 * Wraps a native audio part for editing: it can change the sound file path and the playback
 * region, and it can look up or insert audio effects as mutable wrappers. WavFilePath and
 * NumAudioEffects are inherited from AudioPartBase and read through the same native pointer. The
 * setters return the native success flag unchanged. Lookups and inserts turn a zero native pointer
 * into null and wrap any other pointer in a new MutableAudioEffect or MutableClip.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM
{
    public class MutableAudioPart : AudioPartBase
    {
        #region native interface

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VMM_MutableAudioPart_parent(IntPtr mutableAudioPart);

        /// <summary>
        /// The string is marshaled as a null-terminated UTF-16 copy that lives only for the call,
        /// so the native side has to copy it to keep it. A null string is passed as a zero pointer.
        /// </summary>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern Boolean VIS_VMM_MutableAudioPart_setWavFilePath(IntPtr mutableAudioPart, [MarshalAs(UnmanagedType.LPWStr), In] String path);

        /// <summary>
        /// begin and end are passed through as plain Int32 values, and the result is the native
        /// one-byte success flag.
        /// </summary>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern Boolean VIS_VMM_MutableAudioPart_setRegion(IntPtr mutableAudioPart, Int32 begin, Int32 end);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VMM_MutableAudioPart_audioEffect(IntPtr mutableAudioPart, UIntPtr index);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern Boolean VIS_VMM_MutableAudioPart_hasAudioEffect(IntPtr mutableAudioPart, IntPtr mutableAudioEffect);

        /// <summary>
        /// The native call returns the new effect's pointer, or zero when the insert fails, and
        /// effectID is marshaled the same way as the file path.
        /// </summary>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VMM_MutableAudioPart_insertAudioEffect(IntPtr mutableAudioPart, UIntPtr index, [MarshalAs(UnmanagedType.LPWStr), In] String effectID);

        #endregion

        internal MutableAudioPart(IntPtr pMutableAudioPart)
            : base(pMutableAudioPart)
        {
        }

        public MutableAudioPart(MutableAudioPart mutableAudioPart)
            : base(mutableAudioPart)
        {
        }

        /// <summary>
        /// 親のMutableClipを取得します。
        /// </summary>
        /// <returns>親のMutableClip、無効なオブジェクトの場合はnull</returns>
        public MutableClip Parent
        {
            get
            {
                var pMutableClip = VIS_VMM_MutableAudioPart_parent(_cppObjPtr);
                // Unlike AudioPart.Parent, this getter wraps the parent as a MutableClip rather
                // than a Clip.
                return pMutableClip == IntPtr.Zero ? null : new MutableClip(pMutableClip);
            }
        }

        /// <summary>
        /// AudioPartが参照する音声ファイルパスを設定します。
        /// </summary>
        /// <param name="path">設定する音声ファイルパス</param>
        /// <returns>判定結果 - true:成功、false:引数のpathがnull</returns>
        public Boolean SetWavFilePath(String path)
        {
            // No argument check is done in C#, so a null path reaches the native function as a
            // zero pointer and its result is returned as is.
            return VIS_VMM_MutableAudioPart_setWavFilePath(_cppObjPtr, path);
        }

        /// <summary>
        /// AudioPartの再生領域を変更します。
        /// </summary>
        /// <param name="begin">再生開始位置</param>
        /// <param name="end">再生終了位置</param>
        /// <returns>判定結果 - true:成功、false:正しくない範囲を指定しています</returns>
        public Boolean SetRegion(Int32 begin, Int32 end)
        {
            // The order of begin and end is not checked here. The native call decides whether the
            // range is accepted and reports that through the return value.
            return VIS_VMM_MutableAudioPart_setRegion(_cppObjPtr, begin, end);
        }

        /// <summary>
        /// MutableAudioPartに含まれるMutableAudioEffectのポインタを、指定されたインデックスより取得します。
        /// ※ ミュータブルエフェクトの総数は MutableAudioPart.NumAudioEffects で取得できます。
        /// </summary>
        /// <param name="index">取得したいミュータブルエフェクトのインデックス</param>
        /// <returns>ミュータブルエフェクト、指定位置にエフェクトが存在しない場合はnull</returns>
        public MutableAudioEffect GetAudioEffect(UInt64 index)
        {
            var ptr = VIS_VMM_MutableAudioPart_audioEffect(_cppObjPtr, (UIntPtr)index);
            // The index is converted to UIntPtr for the native size_t parameter, and the result is
            // wrapped as MutableAudioEffect rather than AudioEffect.
            return ptr == IntPtr.Zero ? null : new MutableAudioEffect(ptr);
        }

        /// <summary>
        /// MutableAudioPartが含むMutableAudioEffectであるかを判定をします。
        /// GetAudioEffect と合わせて用いることにより、MutableAudioPartに含まれるMutableAudioEffectリストを走査する際に、
        /// インデックス値を把握する必要なく、単に null か否かでの走査を完了判定する事が可能になります。
        /// </summary>
        /// <param name="mutableAudioEffect">判定したいMutableAudioEffectオブジェクトのポインタ</param>
        /// <returns>判定結果 - true:MutableAudioPartが含む、false:MutableAudioPartが含まない</returns>
        public Boolean HasAudioEffect(MutableAudioEffect mutableAudioEffect)
        {
            return VIS_VMM_MutableAudioPart_hasAudioEffect(_cppObjPtr, (IntPtr)mutableAudioEffect);
        }

        /// <summary>
        /// MutableAudioPartに新しくエフェクトオブジェクトを作成・挿入し、ポインタを返します。
        /// </summary>
        /// <param name="index">挿入する位置</param>
        /// <param name="effectID">挿入するエフェクトの種類を表すユニークなID</param>
        /// <returns>挿入されたエフェクトへのポインタ、挿入に失敗した場合はnull</returns>
        public MutableAudioEffect InsertAudioEffect(UInt64 index, String effectID)
        {
            // A null return does not say why the insert failed, so the caller should check for
            // null before using the result.
            var ptr = VIS_VMM_MutableAudioPart_insertAudioEffect(_cppObjPtr, (UIntPtr)index, effectID);
            return ptr == IntPtr.Zero ? null : new MutableAudioEffect(ptr);
        }
    }
}
