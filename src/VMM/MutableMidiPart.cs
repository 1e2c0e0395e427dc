/*
 * Gives write access to a native MIDI part. It changes the part's duration, style name, voice bank
 * ID and language ID, and it reads, checks and inserts audio effects, MIDI effects, notes and MIDI
 * controllers. Every member forwards the native pointer held by the base class to a matching C
 * entry point in the vmm library. Any non-zero pointer result is wrapped in a new managed object,
 * and zero becomes null so callers can consult the error information. Setters return the native
 * success flag unchanged. Wrappers are created on every call and never cached, so two calls for
 * the same item give distinct objects.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM
{
    public class MutableMidiPart : MidiPartBase
    {
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VMM_MutableMidiPart_parent(
            IntPtr mutableMidiPart
        );

        /// <summary>
        /// Every setter's native bool is read as one byte (U1).
        /// </summary>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableMidiPart_setDuration(
            IntPtr mutableMidiPart,
            Int32 duration);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableMidiPart_setStyleName(
            IntPtr mutableMidiPart,
            [In][MarshalAs(UnmanagedType.LPWStr)] String styleName);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableMidiPart_setVoiceBankID(
            IntPtr mutableMidiPart,
            [In][MarshalAs(UnmanagedType.LPWStr)] String voiceBankID);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableMidiPart_setLangID(
            IntPtr mutableMidiPart,
            Int32 langID);

        /// <summary>
        /// The audio effect, MIDI effect and note lookups take a native size_t-width index, which
        /// UIntPtr matches on both 32-bit and 64-bit processes.
        /// </summary>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VMM_MutableMidiPart_audioEffect(
            IntPtr mutableMidiPart,
            UIntPtr index);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableMidiPart_hasAudioEffect(
            IntPtr mutableMidiPart,
            IntPtr mutableAudioEffect);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VMM_MutableMidiPart_insertAudioEffect(
            IntPtr mutableMidiPart,
            UIntPtr index,
            [In][MarshalAs(UnmanagedType.LPWStr)] String effectID);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VMM_MutableMidiPart_midiEffect(
            IntPtr mutableMidiPart,
            UIntPtr index);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableMidiPart_hasMidiEffect(
            IntPtr mutableMidiPart,
            IntPtr mutableMidiEffect);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VMM_MutableMidiPart_insertMidiEffect(
            IntPtr mutableMidiPart,
            UIntPtr index,
            [In][MarshalAs(UnmanagedType.LPWStr)] String effectID);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VMM_MutableMidiPart_note(
            IntPtr mutableMidiPart,
            UIntPtr index);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableMidiPart_hasNote(
            IntPtr mutableMidiPart,
            IntPtr mutableNote);

        /// <summary>
        /// pos and duration cross as 32-bit integers, and lyric and phoneme cross as UTF-16 wide
        /// strings.
        /// </summary>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VMM_MutableMidiPart_insertNote(
            IntPtr mutableMidiPart,
            Int32 pos,
            Int32 duration,
            [In][MarshalAs(UnmanagedType.LPWStr)] String lyric,
            [In][MarshalAs(UnmanagedType.LPWStr)] String phoneme);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VMM_MutableMidiPart_midiController(
            IntPtr mutableMidiPart,
            VMMMidiControllerType type);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableMidiPart_hasMidiController(
            IntPtr mutableMidiPart,
            IntPtr mutableMidiController);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VMM_MutableMidiPart_addMidiController(
            IntPtr mutableMidiPart,
            VMMMidiControllerType type);

        /// <summary>
        /// Being internal, this constructor cannot be called from outside the assembly; outside
        /// callers obtain instances from library methods or copy an existing one with the public
        /// constructor.
        /// </summary>
        internal MutableMidiPart(
            IntPtr pMutableMidiPart)
            : base(pMutableMidiPart)
        {
        }

        /// <summary>
        /// Builds the new wrapper from an existing one through the base class constructor, and no
        /// native call is made here.
        /// </summary>
        public MutableMidiPart(
            MutableMidiPart mutableMidiPart)
            : base((MidiPartBase)mutableMidiPart)
        {
        }

        // 親（MutableClip）
        public MutableClip Parent
        {
            // A new MutableClip wrapper is created on every read, so ReferenceEquals on two reads
            // is false even when both come from the same part. A zero native pointer becomes null.
            get {
                IntPtr pMutableClip = VIS_VMM_MutableMidiPart_parent(_cppObjPtr);
                return pMutableClip == IntPtr.Zero ? null : new MutableClip(pMutableClip);
            }
        }

#region MutableMidiPartV1

        /// <summary>
        /// MutableMidiPartのdurationを設定する。
        /// </summary>
        /// <param name="duration">新しいdurationの値（単位：ティック）</param>
        /// <returns>失敗した場合false。エラー情報を参照可。</returns>
        public bool SetDuration(Int32 duration)
        {
            // The duration is passed unchanged as a 32-bit tick count. Any rejection by the native
            // side shows up only as a false return, with the reason in the error information.
            return VIS_VMM_MutableMidiPart_setDuration(_cppObjPtr, duration);
        }

        /// <summary>
        /// MutableMidiPartのstyleNameを設定する。
        /// </summary>
        /// <param name="styleName">新しいstyleNameの値</param>
        /// <returns>失敗した場合false。エラー情報を参照可。</returns>
        public bool SetStyleName(String styleName)
        {
            // A null styleName is passed to native code as a null pointer, because LPWStr
            // marshalling maps null that way.
            return VIS_VMM_MutableMidiPart_setStyleName(_cppObjPtr, styleName);
        }

        /// <summary>
        /// MutableMidiPartのvoiceBankIDを設定する。
        /// </summary>
        /// <param name="voiceBankID">新しいvoiceBankIDの値</param>
        /// <returns>失敗した場合false。エラー情報を参照可。</returns>
        public bool SetVoiceBankID(String voiceBankID)
        {
            return VIS_VMM_MutableMidiPart_setVoiceBankID(_cppObjPtr, voiceBankID);
        }

        /// <summary>
        /// MutableMidiPartのlangIDを設定する。
        /// </summary>
        /// <param name="langID">新しいlangIDの値</param>
        /// <returns>失敗した場合false。エラー情報を参照可。</returns>
        public bool SetLangID(Int32 langID)
        {
            // langID is passed as a raw 32-bit integer with no managed validation.
            return VIS_VMM_MutableMidiPart_setLangID(_cppObjPtr, langID);
        }

        /// <summary>
        /// MutableMidiPartの指定したインデックスのMutableAudioEffectからMutableEffectVSTを取得する。
        /// </summary>
        /// <param name="index">MutableMidiPartのaudioEffectのインデックス</param>
        /// <returns>取得できない場合nullを返す。エラー情報を参照可。</returns>
        public MutableAudioEffect GetAudioEffect(UInt64 index)
        {
            // The index is narrowed to the native size type; for example, index 2 becomes a
            // UIntPtr of 2. On a 32-bit process, only values up to 4294967295 can be passed
            // intact.
            IntPtr ptr = VIS_VMM_MutableMidiPart_audioEffect(_cppObjPtr, (UIntPtr)index);
            return ptr == IntPtr.Zero ? null : new MutableAudioEffect(ptr);
        }

        /// <summary>
        /// MutableMidiPartに指定したMutableAudioEffectが含まれているかチェックする。
        /// </summary>
        /// <param name="mutableAudioEffect">チェックするMutableAudioEffectへの参照</param>
        /// <returns>結果がtrueの場合MutableAudioEffectはMutableMidiPartに含まれ、
        ///          結果がfalseの場合MutableAudioEffectはMutableMidiPartに含まれないか、引数が不正</returns>
        public bool HasAudioEffect(MutableAudioEffect mutableAudioEffect)
        {
            // The upcast to EffectBase uses that base type's IntPtr conversion to get the effect's
            // native pointer, which native code then checks against this part.
            return VIS_VMM_MutableMidiPart_hasAudioEffect(_cppObjPtr, (IntPtr)(EffectBase)mutableAudioEffect);
        }

        /// <summary>
        /// MutableMidiPartに新しいMutableEffectVSTのインスタンスを挿入する。
        /// 挿入したMutableEffectの所有権はMutableMidiPartに移動する。
        /// </summary>
        /// <param name="index">MutableMidiPartのaudioEffectのインデックス</param>
        /// <param name="effectID">挿入するオーディオエフェクトの名称。"com.ralleria.vocaloid.vocaloid5vst_chorus"のようになる</param>
        /// <returns>挿入に失敗した場合nullを返す。エラー情報を参照可。</returns>
        public MutableAudioEffect InsertAudioEffect(UInt64 index, String effectID)
        {
            // Because ownership of the inserted effect passes to the part, the returned wrapper
            // refers to an object the part holds rather than one the caller frees. The index
            // chooses the insert position in the audio effect list.
            IntPtr ptr = VIS_VMM_MutableMidiPart_insertAudioEffect(_cppObjPtr, (UIntPtr)index, effectID);
            return ptr == IntPtr.Zero ? null : new MutableAudioEffect(ptr);
        }

        /// <summary>
        /// MutableMidiPartの指定したインデックスのMutableMidiEffectからMutableMidiEffectVSTを取得する。
        /// </summary>
        /// <param name="index">MutableMidiPartのmidiEffectのインデックス</param>
        /// <returns>取得できない場合nullを返す。エラー情報を参照可。</returns>
        public MutableMidiEffect GetMidiEffect(UInt64 index)
        {
            // GetAudioEffect and GetMidiEffect call different native functions, so each index
            // counts only within its own effect list.
            IntPtr ptr = VIS_VMM_MutableMidiPart_midiEffect(_cppObjPtr, (UIntPtr)index);
            return ptr == IntPtr.Zero ? null : new MutableMidiEffect(ptr);
        }

        /// <summary>
        /// MutableMidiPartに指定したMutableMidiEffectが含まれているかチェックする。
        /// </summary>
        /// <param name="mutableMidiEffect">チェックするMutableMidiEffectへの参照</param>
        /// <returns>結果がtrueの場合MutableMidiEffectはMutableMidiPartに含まれ、
        ///          結果がfalseの場合MutableMidiEffectはMutableMidiPartに含まれないか、引数が不正</returns>
        public bool HasMidiEffect(MutableMidiEffect mutableMidiEffect)
        {
            // Both effect kinds go through EffectBase, so HasAudioEffect and HasMidiEffect share
            // one conversion path to the native pointer.
            return VIS_VMM_MutableMidiPart_hasMidiEffect(_cppObjPtr, (IntPtr)(EffectBase)mutableMidiEffect);
        }

        /// <summary>
        /// MutableMidiPartに新しいMutableMidiEffectVSTのインスタンスを挿入する。
        /// 挿入したMutableMidiEffectの所有権はMutableMidiPartに移動する。
        /// </summary>
        /// <param name="index">MutableMidiPartのmidiEffectのインデックス</param>
        /// <param name="effectID">挿入するオーディオエフェクトの名称。"com.ralleria.vocaloid.vocaloid5vst_chorus"のようになる</param>
        /// <returns>挿入に失敗した場合nullを返す。エラー情報を参照可。</returns>
        public MutableMidiEffect InsertMidiEffect(UInt64 index, String effectID)
        {
            // As with InsertAudioEffect, a zero native result becomes null instead of a wrapper,
            // so check for null before using the result.
            IntPtr ptr = VIS_VMM_MutableMidiPart_insertMidiEffect(_cppObjPtr, (UIntPtr)index, effectID);
            return ptr == IntPtr.Zero ? null : new MutableMidiEffect(ptr);
        }

        /// <summary>
        /// MutableMidiPartの指定したIndexのMutableNoteを返す。
        /// </summary>
        /// <param name="index">MutableMidiPartのnoteのインデックス</param>
        /// <returns>取得できない場合nullを返す。エラー情報を参照可。</returns>
        public MutableNote GetNote(UInt64 index)
        {
            // Each call returns a new MutableNote wrapper, but a result kept for a later HasNote
            // call still carries the same native pointer.
            IntPtr ptr = VIS_VMM_MutableMidiPart_note(_cppObjPtr, (UIntPtr)index);
            return ptr == IntPtr.Zero ? null : new MutableNote(ptr);
        }

        /// <summary>
        /// MutableMidiPartに指定したMutableNoteが含まれているかチェックする。
        /// </summary>
        /// <param name="mutableNote">チェックするMutableNoteへの参照</param>
        /// <returns>結果がtrueの場合MutableNoteはMutableMidiPartに含まれ、
        ///          結果がfalseの場合MutableNoteはMutableMidiPartに含まれないか、引数が不正</returns>
        public bool HasNote(MutableNote mutableNote)
        {
            // The upcast to NoteBase supplies the note's native pointer for the membership check.
            return VIS_VMM_MutableMidiPart_hasNote(_cppObjPtr, (IntPtr)(NoteBase)mutableNote);
        }

        /// <summary>
        /// MutableMidiPartにMutableNoteを挿入する。
        /// </summary>
        /// <param name="pos">挿入ノートの開始位置</param>
        /// <param name="duration">挿入ノートの持続時間</param>
        /// <param name="lyric">ノートの歌詞</param>
        /// <param name="phoneme">ノートの音素</param>
        /// <returns>取得できない場合nullを返す。エラー情報を参照可。</returns>
        public MutableNote InsertNote(Int32 pos, Int32 duration, string lyric, string phoneme)
        {
            // Unlike the effect inserts, this takes no list index; the note's place comes from
            // pos, and a wrapper is built only when the native call returns a non-zero pointer.
            IntPtr ptr = VIS_VMM_MutableMidiPart_insertNote(_cppObjPtr, pos, duration, lyric, phoneme);
            return ptr == IntPtr.Zero ? null : new MutableNote(ptr);
        }

        /// <summary>
        /// 指定したタイプのMutableMidiControllerを返す。
        /// </summary>
        /// <param name="type">検索するmidiControllerのタイプ</param>
        /// <returns>取得できない場合nullを返す。エラー情報を参照可。</returns>
        public MutableMidiController GetMidiController(VMMMidiControllerType type)
        {
            // Looks up by controller type rather than by index; null means native code returned no
            // controller for that type.
            IntPtr ptr = VIS_VMM_MutableMidiPart_midiController(_cppObjPtr, type);
            return ptr == IntPtr.Zero ? null : new MutableMidiController(ptr);
        }

        /// <summary>
        /// MutableMidiPartに指定したMutableMidiControllerが含まれているかチェックする。
        /// </summary>
        /// <param name="mutableMidiController">チェックするMutableMidiControllerへの参照</param>
        /// <returns>結果がtrueの場合MutableMidiControllerはMutableMidiPartに含まれ、
        ///          結果がfalseの場合MutableMidiControllerはMutableMidiPartに含まれないか、引数が不正</returns>
        public bool HasMidiController(MutableMidiController mutableMidiController)
        {
            // The upcast to MidiControllerBase supplies the controller's native pointer for the
            // membership check.
            return VIS_VMM_MutableMidiPart_hasMidiController(_cppObjPtr, (IntPtr)(MidiControllerBase)mutableMidiController);
        }

        /// <summary>
        /// MutableMidiPartに新しいMutableMidiControllerのインスタンスを作成する。
        /// 作成したMutableMidiControllerの所有権はMutableMidiPartに残る。
        /// </summary>
        /// <param name="type">作成するmidiControllerのタイプ</param>
        /// <returns>作成に失敗した場合nullを返す。エラー情報を参照可。</returns>
        public MutableMidiController AddMidiController(VMMMidiControllerType type)
        {
            // Per the summary, the part keeps ownership. A later GetMidiController with the same
            // type asks native code again and yields a separate wrapper object.
            IntPtr ptr = VIS_VMM_MutableMidiPart_addMidiController(_cppObjPtr, type);
            return ptr == IntPtr.Zero ? null : new MutableMidiController(ptr);
        }

#endregion //MutableMidiPartV1

    }
}
