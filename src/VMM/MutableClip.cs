/*
 * Editable clip wrapper that sets vendor name, part key and tempo, creates or fetches its audio
 * and MIDI parts, exposes its editable filter, and saves itself as a user clip. Each member passes
 * the stored native pointer to a vmm entry point and wraps any non-zero returned pointer in a new
 * managed object, returning null for zero. Destroy is the only member here that changes the
 * pointer: on success it sets it to zero, after which the other members pass a zero pointer to the
 * native side. Copies made with the public constructor share the native clip, so destroying
 * through one leaves the others holding the old address.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;


namespace Ralleria.VOCALOID.VMM
{
    //! @brief 編集可能なクリップ
    public class MutableClip : ClipBase
    {
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VMM_MutableClip_destroy(IntPtr mutableClip);
        
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VMM_MutableClip_setVendorName(
                                                IntPtr mutableClip, 
                                                [In, MarshalAs(UnmanagedType.LPWStr)]
                                                    string vendorName);
        
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VMM_MutableClip_setPartKey(
                                                IntPtr mutableClip, 
                                                    Key partKey);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VMM_MutableClip_setPartTempo(
                                                IntPtr mutableClip, 
                                                    int tempo);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr VIS_VMM_MutableClip_filter(IntPtr mutableClip);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr VIS_VMM_MutableClip_createAudioPart(
                                                IntPtr mutableClip);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr VIS_VMM_MutableClip_audioPart(IntPtr mutableClip);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VMM_MutableClip_hasAudioPart(
                                                    IntPtr mutableClip, 
                                                    IntPtr mutableAudioPart);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr VIS_VMM_MutableClip_createMidiPart(
                                                IntPtr mutableClip);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr VIS_VMM_MutableClip_midiPart(IntPtr mutableClip);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VMM_MutableClip_hasMidiPart(
                                                    IntPtr mutableClip, 
                                                    IntPtr mutableMidiPart);

        /// <summary>
        /// The native save returns a user-clip pointer and fills error through an out parameter;
        /// prettify is marshalled as a single byte.
        /// </summary>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr VIS_VMM_MutableClip_save(
                                                IntPtr      mutableClip, 
                                                [In, MarshalAs(UnmanagedType.LPWStr)]
                                                    string      name, 
                                                [MarshalAs(UnmanagedType.U1)]
                                                    bool        prettify,
                                                out VMMError    error);

        /// <summary>
        /// Internal, so only code in this assembly can wrap a raw pointer; code outside gets
        /// instances from other wrappers or by copying one.
        /// </summary>
        internal MutableClip(IntPtr pMutableClip) : base(pMutableClip) { }
        /// <summary>
        /// Shares the source's native pointer; it does not duplicate the clip.
        /// </summary>
        public MutableClip(MutableClip mutableClip) : base(mutableClip) { }

        //! @brief ベンダー名のセット
        //! @date    2015/06/30
        public string VenderName
        {
            // The value is marshalled as a null-terminated UTF-16 string (LPWStr) for the native
            // call.
            set { VIS_VMM_MutableClip_setVendorName(this._cppObjPtr, value); }
        }
        //! @brief フィルタ情報
        //! @date    2015/06/30
        public MutableFilter Filter
        {
            get
            {
                // Each read builds a new MutableFilter wrapper; a zero pointer gives null.
                var pFilter = VIS_VMM_MutableClip_filter(this._cppObjPtr);
                return (pFilter != IntPtr.Zero)
                    ? new MutableFilter(pFilter)
                    : null;
            }
        }
        //! @brief 作成済みオーディオパート
        //! @date    2015/06/30
        public MutableAudioPart CreateAudioPart
        {
            get
            {
                // Unlike AudioPart, every read of this property calls the native create function
                // again, so it is not a plain lookup; keep the result if it is needed more than
                // once.
                var pMutablePart = VIS_VMM_MutableClip_createAudioPart(
                                        this._cppObjPtr);
                return (pMutablePart != IntPtr.Zero)
                    ? new MutableAudioPart(pMutablePart)
                    : null;
            }
        }
        //! @brief 構成済みオーディオパート
        //! @date    2015/06/30
        public MutableAudioPart AudioPart
        {
            get
            {
                // Fetches the audio part the native clip currently reports, without calling the
                // create function; null when the native side returns zero.
                var pMutableAudioPart = VIS_VMM_MutableClip_audioPart(
                                                    this._cppObjPtr);
                return (pMutableAudioPart != IntPtr.Zero)
                    ? new MutableAudioPart(pMutableAudioPart)
                    : null;
            }
        }
        //! @brief 作成済みMIDIパート
        //! @date    2015/07/02
        public MutableMidiPart CreateMidiPart
        {
            get
            {
                // Same pattern as CreateAudioPart: each read calls the native create function,
                // here for a MIDI part.
                var pMutableMidiPart = VIS_VMM_MutableClip_createMidiPart(
                                        this._cppObjPtr);
                return (pMutableMidiPart != IntPtr.Zero)
                    ? new MutableMidiPart(pMutableMidiPart)
                    : null;
            }
        }
        //! @brief 構成済みMIDIパート
        //! @date    2015/07/02
        public MutableMidiPart MidiPart
        {
            get
            {
                // Plain lookup of the clip's MIDI part with no create call; null when the native
                // side returns zero.
                var pMutableMidiPart = VIS_VMM_MutableClip_midiPart(
                                        this._cppObjPtr);
                return (pMutableMidiPart != IntPtr.Zero)
                    ? new MutableMidiPart(pMutableMidiPart)
                    : null;
            }
        }
        //! @brief 編集可能なクリップの破棄
        //! @date    2015/06/30
        public bool Destroy()
        {
            // The pointer is cleared only when the native destroy reports success; on failure it
            // is left unchanged and false is returned.
            if(VIS_VMM_MutableClip_destroy(this._cppObjPtr))
            {
                // Clearing it stops this wrapper from passing the destroyed address to later
                // calls; other copies of this clip still hold it.
                this._cppObjPtr = IntPtr.Zero;
                return true;
            }
            return false;
        }
        //! @brief 指定したオーディオパートを当クリップが保持しているか
        //! @date    2015/06/30
        public bool HasAudioPart(MutableAudioPart mutableAudioPart)
        {
            // The part's raw pointer goes through its explicit IntPtr conversion, so the native
            // side decides membership from the pointer rather than from managed references.
            return VIS_VMM_MutableClip_hasAudioPart(this._cppObjPtr,
                                                (IntPtr)mutableAudioPart);
        }
        //! @brief 指定したMIDIパートを当クリップが保持しているか
        //! @date    2015/07/02
        public bool HasMidiPart(MutableMidiPart mutableMidiPart)
        {
            // Same membership test as HasAudioPart, using the MIDI part's native pointer.
            return VIS_VMM_MutableClip_hasMidiPart(this._cppObjPtr,
                                                (IntPtr)mutableMidiPart);
        }
        //! @brief クリップをsystemフォルダに保存
        //! @date    2015/07/02
        public UserClip Save(   string name, 
                                bool prettify,
                                out VMMError    error)
        {
            // error is an out parameter filled by the native call, so it is set whenever Save
            // returns normally, whether or not a clip came back.
            var pUserClip = VIS_VMM_MutableClip_save(
                                this._cppObjPtr,
                                name,
                                prettify,
                                out error);
            // A zero result gives null instead of a UserClip; read error alongside it.
            return (pUserClip != IntPtr.Zero)
                ? new UserClip(pUserClip)
                : null;
        }

        //! @brief パートキーの設定
        //! @date    2017/03/22
        public bool SetPartKey(Key partKey)
        {
            // Returns the native success flag directly; Key is passed by value as the native
            // signature declares.
            return VIS_VMM_MutableClip_setPartKey(this._cppObjPtr, partKey);
        }

        //! @brief パートテンポの設定
        //! @date    2017/03/22
        public bool SetPartTempo(int tempo)
        {
            // The tempo reaches the native call unchanged, with no range check on the managed
            // side.
            return VIS_VMM_MutableClip_setPartTempo(this._cppObjPtr, tempo);
        }
    }
}
