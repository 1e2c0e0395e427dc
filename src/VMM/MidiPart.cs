/*
 * Wraps a native MIDI part as a read-only object for looking up its parent clip, audio effects,
 * MIDI effects, notes and MIDI controllers. Lookups by index or by controller type return a new
 * wrapper, or null when the native side returns a zero pointer. The Has methods turn a wrapper
 * back into a raw pointer and let the native part decide whether it holds that object. The counts
 * that pair with the indexed getters come from MidiPartBase.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM
{
    public class MidiPart : MidiPartBase
    {
        #region native interface

        /// <summary>
        /// Every entry point takes the part's native pointer first. Object arguments are raw native
        /// pointers, and indices are UIntPtr so that they match the native size_t width.
        /// </summary>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VMM_MidiPart_parent(IntPtr part);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VMM_MidiPart_audioEffect(IntPtr part, UIntPtr index);

        /// <summary>
        /// U1 reads each Has result as a one-byte native bool; without it the runtime would treat
        /// the return as a four-byte BOOL.
        /// </summary>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern Boolean VIS_VMM_MidiPart_hasAudioEffect(IntPtr part, IntPtr audioEffect);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VMM_MidiPart_midiEffect(IntPtr part, UIntPtr index);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern Boolean VIS_VMM_MidiPart_hasMidiEffect(IntPtr part, IntPtr midiEffect);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VMM_MidiPart_note(IntPtr part, UIntPtr index);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern Boolean VIS_VMM_MidiPart_hasNote(IntPtr part, IntPtr note);

        /// <summary>
        /// The enum is marshaled as its underlying integer, so the native side picks the controller
        /// by that number.
        /// </summary>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VMM_MidiPart_midiController(IntPtr part, VMMMidiControllerType type);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern Boolean VIS_VMM_MidiPart_hasMidiController(IntPtr part, IntPtr midiController);

        #endregion

        internal MidiPart(IntPtr pPart)
            : base(pPart)
        {
        }

        public MidiPart(MidiPart part)
            : base(part)
        {
        }

        /// <summary>
        /// MidiPartの親クリップを取得します。
        /// </summary>
        /// <returns>親クリップ、親クリップが存在しない場合はnull</returns>
        public Clip Parent
        {
            get
            {
                var pClip = VIS_VMM_MidiPart_parent(_cppObjPtr);
                // Gives null when the part has no parent clip; otherwise it gives a new Clip
                // wrapper on each read, never a cached one.
                return pClip == IntPtr.Zero ? null : new Clip(pClip);
            }
        }

        /// <summary>
        /// MidiPartに含まれるオーディオエフェクトのポインタを指定したインデックスより取得します。
        /// ※ オーディオエフェクトの総数は NumAudioEffects により取得可能です。
        /// </summary>
        /// <param name="index">取得したいオーディオエフェクトのインデックス</param>
        /// <returns>オーディオエフェクトのポインタ、指定位置にオーディオエフェクトが無い場合はnull</returns>
        public AudioEffect GetAudioEffect(UInt64 index)
        {
            // The UInt64 index is converted to UIntPtr to fit the native size_t parameter.
            var ptr = VIS_VMM_MidiPart_audioEffect(_cppObjPtr, (UIntPtr)index);
            return ptr == IntPtr.Zero ? null : new AudioEffect(ptr);
        }

        /// <summary>
        /// MidiPartに含まれるオーディオエフェクトにaudioEffectが含まれるかを判定します。
        /// GetAudioEffect と合わせて用いることにより、MidiPart に含まれる AudioEffect リストを走査する際に、
        /// インデックス値を把握する必要なく、単に null か否かでの走査を完了判定する事が可能になります。
        /// </summary>
        /// <param name="audioEffect">audioEffectのポインタ</param>
        /// <returns>判定結果 - true:含む、false:含まない</returns>
        public Boolean HasAudioEffect(AudioEffect audioEffect)
        {
            // The explicit conversion on the wrapper type hands the raw pointer back. The answer
            // comes from the native function, not from C# reference equality.
            return VIS_VMM_MidiPart_hasAudioEffect(_cppObjPtr, (IntPtr)audioEffect);
        }

        /// <summary>
        /// MidiPartに含まれるミディエフェクトのポインタを指定したインデックスより取得します。
        /// ※ ミディエフェクトの総数は NumMidiEffects により取得可能です。
        /// </summary>
        /// <param name="index">取得したいミディエフェクトのインデックス</param>
        /// <returns>ミディエフェクトのポインタ、指定位置にミディエフェクトが無い場合はnull</returns>
        public MidiEffect GetMidiEffect(UInt64 index)
        {
            var ptr = VIS_VMM_MidiPart_midiEffect(_cppObjPtr, (UIntPtr)index);
            // Follows the same rule as the audio effect lookup: a zero pointer becomes null, and
            // any other pointer becomes a new MidiEffect wrapper.
            return ptr == IntPtr.Zero ? null : new MidiEffect(ptr);
        }

        /// <summary>
        /// MidiPartに含まれるミディエフェクトにmidiEffectが含まれるかを判定します。
        /// GetMidiEffect と合わせて用いることにより、MidiPart に含まれる MidiEffect リストを走査する際に、
        /// インデックス値を把握する必要なく、単に null か否かでの走査を完了判定する事が可能になります。
        /// </summary>
        /// <param name="midiEffect">midiEffectのポインタ</param>
        /// <returns>判定結果 - true:含む、false:含まない</returns>
        public Boolean HasMidiEffect(MidiEffect midiEffect)
        {
            return VIS_VMM_MidiPart_hasMidiEffect(_cppObjPtr, (IntPtr)midiEffect);
        }

        /// <summary>
        /// MidiPartに含まれるノートのポインタを指定したインデックスより取得します。
        /// ※ ノートの総数は NumNotes により取得可能です。
        /// </summary>
        /// <param name="index">取得したいノートのインデックス</param>
        /// <returns>ノートのポインタ、指定位置にノートが無い場合はnull</returns>
        public Note GetNote(UInt64 index)
        {
            var ptr = VIS_VMM_MidiPart_note(_cppObjPtr, (UIntPtr)index);
            // A new Note wrapper is made for each call, even for the same index.
            return ptr == IntPtr.Zero ? null : new Note(ptr);
        }

        /// <summary>
        /// MidiPartに含まれるノートにnoteが含まれるかを判定します。
        /// GetNote と合わせて用いることにより、MidiPart に含まれる Note リストを走査する際に、
        /// インデックス値を把握する必要なく、単に null か否かでの走査を完了判定する事が可能になります。
        /// </summary>
        /// <param name="note">noteのポインタ</param>
        /// <returns>判定結果 - true:含む、false:含まない</returns>
        public Boolean HasNote(MidiEffect note)
        {
            return VIS_VMM_MidiPart_hasNote(_cppObjPtr, (IntPtr)note);
        }

        /// <summary>
        /// MidiPartに含まれるノートにnoteが含まれるかを判定します。
        /// </summary>
        /// <param name="note">noteのポインタ</param>
        /// <returns>判定結果 - true:含む、false:含まない</returns>
        public Boolean HasNote(Note note)
        {
            // The note is checked by the native function through its raw pointer, not by comparing
            // C# references.
            return VIS_VMM_MidiPart_hasNote(_cppObjPtr, (IntPtr)note);
        }

        /// <summary>
        /// MidiPartが保有しているMIDIコントローラのポインタを、指定したタイプより取得します。
        /// 指定したタイプのMIDIコントローラが保有されていない場合はnullを返します。
        /// </summary>
        /// <param name="type">取得したいMIDIコントローラのタイプ</param>
        /// <returns>MIDIコントローラのポインタ、指定タイプのコントローラが存在しない場合はnull</returns>
        public MidiController GetMidiController(VMMMidiControllerType type)
        {
            var ptr = VIS_VMM_MidiPart_midiController(_cppObjPtr, type);
            // Lookup is by controller type, not by index, so null here means the part holds no
            // controller of the requested type.
            return ptr == IntPtr.Zero ? null : new MidiController(ptr);
        }

        /// <summary>
        /// MidiPartが保有するMIDIコントローラのポインタを、指定したMIDIコントローラと同一なものがあるかを判定します。
        /// 指定したMIDIコントローラと同一なものを保有している場合はtrueを返します。
        /// </summary>
        /// <param name="midiController">判定したいMIDIコントローラ</param>
        /// <returns>判定結果</returns>
        public Boolean HasMidiController(MidiController midiController)
        {
            // The controller is converted to its raw pointer and checked by the native function
            // against the controllers the part holds.
            return VIS_VMM_MidiPart_hasMidiController(_cppObjPtr, (IntPtr)midiController);
        }
    }
}
