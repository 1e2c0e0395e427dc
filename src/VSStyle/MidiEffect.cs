/*
 * Wraps a pointer to a native MIDI effect and steps to the adjacent MIDI effects, building a new
 * MidiEffect for each nonzero neighbour pointer that vsstyle returns. Shared properties and
 * parameter access come from Effect.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSStyle
{
    /// <summary>
    /// midiEffect情報。
    /// </summary>
    public class MidiEffect : Effect
    {
        /// <summary>
        /// Pointers from native calls come in here, and Effect's constructor throws
        /// ArgumentException on IntPtr.Zero.
        /// </summary>
        internal MidiEffect(IntPtr pMidiEffect) : base(pMidiEffect)
        {
        }

        /// <summary>
        /// constな参照を作成します。
        /// </summary>
        public MidiEffect(MidiEffect midiEffect) :  base(midiEffect)
        {
        }

        /// <summary>
        /// 次のMIDIEffect情報(Freeしないでください)
        /// </summary>
        public MidiEffect Next
        {
            get
            {
                var tmpPtr = MidiEffect_next(_cppObjPtr);
                // Testing for zero first avoids that exception and turns the end of the chain into
                // null. Each call creates a new wrapper, so compare neighbours by their (IntPtr)
                // values, not by reference.
                if(tmpPtr != IntPtr.Zero)
                {
                    return new MidiEffect(tmpPtr);
                }

                return null;
            }
        }

        /// <summary>
        /// 前のMIDIEffect情報(Freeしないでください)
        /// </summary>
        public MidiEffect Prev
        {
            get
            {
                var tmpPtr = MidiEffect_prev(_cppObjPtr);
                // The same pattern runs backwards: a zero pointer marks the first effect and
                // yields null.
                if (tmpPtr != IntPtr.Zero)
                {
                    return new MidiEffect(tmpPtr);
                }

                return null;
            }
        }

        #region アンマネージ呼び出し

        /// <summary>
        /// 次のMidiEffect型オブジェクトへのポインタを返します。
        /// </summary>
        /// <param name="midiEffectHandle">MidiEffect型オブジェクトへのポインタ。</param>
        /// <returns>次のMidiEffectを返します。存在しない場合は0を返します。</returns>
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr MidiEffect_next(IntPtr midiEffectHandle);

        /// <summary>
        /// 前のMidiEffect型オブジェクトへのポインタを返します。
        /// </summary>
        /// <param name="midiEffectHandle">MidiEffect型オブジェクトへのポインタ。</param>
        /// <returns>前のMidiEffectを返します。存在しない場合は0を返します。</returns>
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr MidiEffect_prev(IntPtr midiEffectHandle);
        #endregion

    }
}
