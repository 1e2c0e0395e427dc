/*
 * Wraps a native MIDI effect in the mutable tree and steps to the adjacent MIDI effects, turning
 * each nonzero neighbour pointer from vsstyle into a new wrapper. Everything else comes from
 * MutableEffect.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSStyle
{
    /// <summary>
    /// VOCALOID BOXのMIDIEffect情報。
    /// 取得できるパラメーターは制限されます。
    /// </summary>
    public class MutableMidiEffect : MutableEffect
    {
        /// <summary>
        /// MutableEffect's constructor throws ArgumentException on IntPtr.Zero.
        /// </summary>
        internal MutableMidiEffect(IntPtr pMutableMidiEffect) : base(pMutableMidiEffect)
        {
        }

        /// <summary>
        /// constな参照を作成します。
        /// </summary>
        public MutableMidiEffect(MutableMidiEffect mutableMidiEffect) : base(mutableMidiEffect)
        {
        }

        public MutableMidiEffect Next
        {
            get
            {
                var tmpPtr = MutableMidiEffect_next(_cppObjPtr);
                // Zero marks the last effect and returns null instead of reaching that exception.
                // Each call builds a new wrapper object.
                if(tmpPtr != IntPtr.Zero)
                {
                    return new MutableMidiEffect(tmpPtr);
                }

                return null;
            }
        }


        public MutableMidiEffect Prev
        {
            get
            {
                var tmpPtr = MutableMidiEffect_prev(_cppObjPtr);
                // Zero before the first effect likewise returns null.
                if (tmpPtr != IntPtr.Zero)
                {
                    return new MutableMidiEffect(tmpPtr);
                }

                return null;
            }
        }

        #region アンマネージ呼び出し
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr MutableMidiEffect_next(IntPtr mutableMidiEffectHandle);

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr MutableMidiEffect_prev(IntPtr mutableMidiEffectHandle);
        #endregion
    }
}
