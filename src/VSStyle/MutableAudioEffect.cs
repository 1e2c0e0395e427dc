/*
 * Wraps a native audio effect in the mutable tree and steps to the adjacent audio effects there.
 * Parameter access, Move and Parent come from MutableEffect. Each nonzero neighbour pointer
 * returned by vsstyle becomes a new wrapper.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSStyle
{
    /// <summary>
    /// VOCALOID BOXのAudioEffect情報。
    /// 取得できるパラメーターは制限されます。
    /// </summary>
    public class MutableAudioEffect:MutableEffect
    {
        /// <summary>
        /// MutableEffect's constructor throws ArgumentException for IntPtr.Zero, so only nonzero
        /// native pointers belong here.
        /// </summary>
        internal MutableAudioEffect(IntPtr pMutableEffect) : base(pMutableEffect)
        {
        }

        /// <summary>
        /// constな参照を作成します。
        /// </summary>
        public MutableAudioEffect(MutableAudioEffect mutableEffect) : base(mutableEffect)
        {
        }

        /// <summary>
        /// 次のeffectを返します。
        /// </summary>
        public MutableAudioEffect Next
        {
            get
            {
                var tmpPtr = MutableAudioEffect_next(_cppObjPtr);
                // The zero test keeps that exception from surfacing at the end of the chain and
                // returns null instead.
                if (tmpPtr != IntPtr.Zero)
                {
                    return new MutableAudioEffect(tmpPtr);
                }

                return null;
            }
        }

        /// <summary>
        /// 一つ前のeffectを返す
        /// </summary>
        public MutableAudioEffect Prev
        {
            get
            {
                var tmpPtr = MutableAudioEffect_prev(_cppObjPtr);
                // A zero pointer before the first effect likewise gives null.
                if (tmpPtr != IntPtr.Zero)
                {
                    return new MutableAudioEffect(tmpPtr);
                }

                return null;
            }
        }
        #region アンマネージ呼び出し

        /// <returns>次のMutableAudioEffectを返します。存在しない場合は0を返します。</returns>
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr MutableAudioEffect_next(IntPtr mutableAudioEffectHandle);

        /// <returns>前のMutableAudioEffectを返します。存在しない場合は0を返します。</returns>
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr MutableAudioEffect_prev(IntPtr mutableAudioEffectHandle);
        #endregion
    }
}
