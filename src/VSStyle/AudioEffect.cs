/*
 * Wraps a pointer to a native audio effect from the vsstyle library and lets callers step to the
 * neighbouring audio effects in either direction. Each step asks the native side for the adjacent
 * pointer and, when that pointer is nonzero, builds a new AudioEffect around it. Type, Id, Parent
 * and parameter access all come from Effect.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSStyle
{
    /// <summary>
    /// AudioEffect情報。
    /// 
    /// (UIなどへの一方通行を前提としています)
    /// </summary>
    public class AudioEffect : Effect
    {
        /// <summary>
        /// Pointers from native calls arrive here, and Effect's constructor throws
        /// ArgumentException on IntPtr.Zero.
        /// </summary>
        internal AudioEffect(IntPtr pAudioEffect) : base(pAudioEffect)
        {
        }

        /// <summary>
        /// constな参照を作成します。
        /// </summary>
        public AudioEffect(Effect audioEffect) : base(audioEffect)
        {
        }

        /// <summary>
        /// 次のAudioEffectを返します。
        /// </summary>
        public AudioEffect Next
        {
            get
            {
                var tmpPtr = AudioEffect_next(_cppObjPtr);
                // The zero test is needed because constructing from IntPtr.Zero throws, so the end
                // of the chain becomes null instead. Each call returns a new wrapper, so two calls
                // give distinct objects for one native effect; compare their (IntPtr) values, not
                // their references.
                if (tmpPtr != IntPtr.Zero)
                {
                    return new AudioEffect(tmpPtr);
                }

                return null;
            }
        }

        /// <summary>
        /// 前のAudioEffectを返します。
        /// </summary>
        public AudioEffect Prev
        {
            get
            {
                var tmpPtr = AudioEffect_prev(_cppObjPtr);
                // As with Next, a zero pointer marks the start of the chain and yields null.
                if (tmpPtr != IntPtr.Zero)
                {
                    return new AudioEffect(tmpPtr);
                }

                return null;
            }
        }

        #region アンマネージ呼び出し

        /// <summary>
        /// 次のAudioEffect型オブジェクトへのポインタを返します。
        /// </summary>
        /// <param name="audioEffectHandle">AudioEffect型オブジェクトへのポインタ。</param>
        /// <returns>次のAudioEffectを返します。存在しない場合は0を返します。</returns>
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr AudioEffect_next(IntPtr audioEffectHandle);

        /// <summary>
        /// 前のAudioEffect型オブジェクトへのポインタを返します。
        /// </summary>
        /// <param name="audioEffectHandle">AudioEffect型オブジェクトへのポインタ。</param>
        /// <returns>前のAudioEffectを返します。存在しない場合は0を返します。</returns>
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr AudioEffect_prev(IntPtr audioEffectHandle);
        #endregion

    }
}
