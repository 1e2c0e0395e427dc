/*
 * Wraps one style object from the native "vsstyle" library through its handle and exposes its
 * metadata: id, path, name, vendor and type, plus several lists. Each list is read through a pair
 * of calls, a Num property for the count and an indexed method for each element, so callers loop
 * an index from 0 while it is below that count. Native size_t values cross the boundary as
 * UIntPtr. Counts are widened to ulong, and ulong indexes are cast back to UIntPtr. Strings are
 * read as UTF-16. Effects come back as new AudioEffect or MidiEffect wrappers, and the Has methods
 * pass an effect's handle back to native code.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSStyle {
    /// <summary>
    /// VSStyle Styleクラス
    /// </summary>
    public class Style {

        #region インポート

        /// <summary>
        /// Per-style imports take the handle stored in _cppObjPtr. Every list has a num function
        /// and an indexed getter, and both use size_t, declared as UIntPtr so its width follows the
        /// process bitness. Style_minLangID, Style_maxLangID and Style_singerIDLength take no
        /// handle.
        /// </summary>
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Style_parent( IntPtr styleHandle );
        
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern VSStyleType Style_type( IntPtr styleHandle );
        
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Style_id( IntPtr styleHandle );
        
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Style_path(IntPtr styleHandle);
        
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Style_name(IntPtr styleHandle);
        
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern UIntPtr Style_numLanguage( IntPtr styleHandle );
        
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern int Style_language( IntPtr styleHandle, UIntPtr size_t_index );
        
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern int Style_minLangID();
        
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern int Style_maxLangID();
        
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern UIntPtr Style_numSingerGroup( IntPtr styleHandle );
        
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Style_singerGroup( IntPtr styleHandle, UIntPtr size_t_index );
        
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern UIntPtr Style_numSingerID( IntPtr styleHandle );
        
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Style_singerID( IntPtr styleHandle, UIntPtr size_t_index );
        
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern UIntPtr Style_singerIDLength();
        
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern UIntPtr Style_numGenre( IntPtr styleHandle );
        
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Style_genre( IntPtr styleHandle, UIntPtr size_t_index );
        
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern UIntPtr Style_numSubGenre( IntPtr styleHandle );
        
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Style_subGenre( IntPtr styleHandle, UIntPtr size_t_index );
        
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern UIntPtr Style_numColor( IntPtr styleHandle );
        
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Style_color( IntPtr styleHandle, UIntPtr size_t_index );
        
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern UIntPtr Style_numAudioEffect( IntPtr styleHandle );
        
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern UIntPtr Style_numMidiEffect( IntPtr styleHandle );
        
        /// <summary>
        /// MarshalAs U1 reads the return value as a single byte, matching a one-byte C++ bool. The
        /// default marshalling would read a four-byte Win32 BOOL instead.
        /// </summary>
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        [return:MarshalAs(UnmanagedType.U1)]
        private static extern bool Style_hasAudioEffect( IntPtr styleHandle, IntPtr audioEffectHandle );
        
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        [return:MarshalAs(UnmanagedType.U1)]
        private static extern bool Style_hasMidiEffect( IntPtr styleHandle, IntPtr midiEffectHandle );
        
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Style_audioEffect( IntPtr styleHandle, UIntPtr size_t_index );
        
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Style_midiEffect( IntPtr styleHandle, UIntPtr size_t_index );
        
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Style_vendor( IntPtr styleHandle );

        #endregion


        #region メタ

        /// <summary>
        /// Exposes the raw handle for native calls that need it. A null argument raises
        /// NullReferenceException because obj is dereferenced.
        /// </summary>
        public static explicit operator IntPtr ( Style obj )
        {
            return obj._cppObjPtr;
        }
        /// <summary>
        /// The native handle. It is set once, in a constructor, and never released, because this
        /// class has no finalizer and no Dispose.
        /// </summary>
        protected IntPtr _cppObjPtr = IntPtr.Zero;
        #endregion



        #region メンバ変数
 
		/// <summary>
		/// 指定したC++オブジェクトをラップしたオブジェクトを生成する
		/// </summary>
		/// <param name="pStyle">Styleオブジェクトへのポインタ</param>
        internal Style( IntPtr pStyle ) {
            // A zero handle is refused so that every instance wraps something. For that reason
            // Parent checks for zero itself before constructing a StyleManager.
            if ( pStyle == IntPtr.Zero ) {
                throw new ArgumentException( "アンマネージオブジェクトではない" );
            }
            this._cppObjPtr = pStyle;
        }

		/// <summary>
		/// 指定したStyleオブジェクトをラップしたオブジェクトを生成する
		/// </summary>
		/// <param name="style">Styleオブジェクト</param>
        protected Style( Style style ) {
            if ( style == null ) {
                throw new ArgumentNullException( "オブジェクトがnull" );
            }
            // Shares the handle, so both instances refer to the same native style.
            this._cppObjPtr = style._cppObjPtr;
        }
        #endregion


		/// <summary>
		/// スタイルマネージャを取得する
		/// </summary>
        public StyleManager Parent {
            get {
                IntPtr ptr = Style_parent( this._cppObjPtr );
                // Zero means the style has no manager, so the property returns null instead of
                // wrapping it.
                return ( ptr == IntPtr.Zero ) ? null : new StyleManager( ptr );
            }
        }
 
		/// <summary>
		/// スタイルの種類を取得する
		/// </summary>
        public VSStyleType Type {
            get {
                return Style_type( this._cppObjPtr );
            }
        }
 
		/// <summary>
		/// スタイルのIDを取得する
		/// </summary>
        public string Id {
            get {
                // Marshal.PtrToStringUni returns null for a zero pointer, so a missing id reads as
                // null. The same holds for Path, Name, Vendor and the indexed string methods.
                return Marshal.PtrToStringUni( Style_id( this._cppObjPtr ) );
            }
        }
 
		/// <summary>
		/// スタイルのパスを取得する
		/// </summary>
        public string Path {
            get {
                return Marshal.PtrToStringUni( Style_path( this._cppObjPtr ) );
            }
        }
 
		/// <summary>
		/// スタイルの名前を取得する
		/// </summary>
        public string Name {
            get {
                return Marshal.PtrToStringUni( Style_name( this._cppObjPtr ) );
            }
            protected set {}
        }
 
		/// <summary>
		/// スタイルでサポートしている言語の数を取得する
		/// </summary>
        public ulong NumLanguage {
            get {
                UIntPtr value = Style_numLanguage( this._cppObjPtr );
                // UIntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one. The count is read
                // at the matching width and widened to ulong. For example, a native count of 3
                // gives 3u widened to 3UL on 32-bit, and 3UL directly on 64-bit.
                return ( UIntPtr.Size == 4 ) ? value.ToUInt32() : value.ToUInt64(); 
            }
        }
 
		/// <summary>
		/// 言語の最小値を取得する
		/// </summary>
        public int MinLangID {
            get {
                // No handle is passed, so every Style instance reports the same value. MaxLangID
                // works the same way.
                return Style_minLangID(  );
            }
        }
 
		/// <summary>
		/// 言語の最大値を取得する
		/// </summary>
        public int MaxLangID {
            get {
                return Style_maxLangID(  );
            }
        }
 
		/// <summary>
		/// スタイルのサウンドファイルに含まれる歌声シリーズの数を取得する
		/// </summary>
        public ulong NumSingerGroup {
            get {
                UIntPtr value = Style_numSingerGroup( this._cppObjPtr );
                // Uses the same width-dependent widening as NumLanguage. It is the upper bound for
                // SingerGroup indexes.
                return ( UIntPtr.Size == 4 ) ? value.ToUInt32() : value.ToUInt64(); 
            }
        }
 
		/// <summary>
		/// スタイルのサウンドファイル中の歌声シリーズIDの数を取得する
		/// </summary>
        public ulong NumSingerID {
            get {
                UIntPtr value = Style_numSingerID( this._cppObjPtr );
                // The upper bound for SingerID indexes.
                return ( UIntPtr.Size == 4 ) ? value.ToUInt32() : value.ToUInt64(); 
            }
        }
 
		/// <summary>
		/// スタイルのサウンドファイル中に含まれる歌声音源IDのバイト数を取得する
		/// </summary>
        public ulong SingerIDLength {
            get {
                // Takes no handle, so the byte length is the same for every style. It is converted
                // with the same width check as the counts.
                UIntPtr value = Style_singerIDLength(  );
                return ( UIntPtr.Size == 4 ) ? value.ToUInt32() : value.ToUInt64(); 
            }
        }
 
		/// <summary>
		/// ジャンルの数を取得する
		/// </summary>
        public ulong NumGenre {
            get {
                UIntPtr value = Style_numGenre( this._cppObjPtr );
                // The upper bound for Genre indexes. NumSubGenre and NumColor likewise bound
                // SubGenre and Color.
                return ( UIntPtr.Size == 4 ) ? value.ToUInt32() : value.ToUInt64(); 
            }
        }
 
		/// <summary>
		/// サブジャンルの数を取得する
		/// </summary>
        public ulong NumSubGenre {
            get {
                UIntPtr value = Style_numSubGenre( this._cppObjPtr );
                return ( UIntPtr.Size == 4 ) ? value.ToUInt32() : value.ToUInt64(); 
            }
        }
 
		/// <summary>
		/// 色の数を取得する
		/// </summary>
        public ulong NumColor {
            get {
                UIntPtr value = Style_numColor( this._cppObjPtr );
                return ( UIntPtr.Size == 4 ) ? value.ToUInt32() : value.ToUInt64(); 
            }
        }
 
		/// <summary>
		/// スタイル中のオーディオエフェクトの数を取得する
		/// </summary>
        public ulong NumAudioEffect {
            get {
                UIntPtr value = Style_numAudioEffect( this._cppObjPtr );
                // The upper bound for AudioEffect indexes, just as NumMidiEffect bounds
                // MidiEffect.
                return ( UIntPtr.Size == 4 ) ? value.ToUInt32() : value.ToUInt64(); 
            }
        }
 
		/// <summary>
		/// スタイル中のMIDIエフェクトの数を取得する
		/// </summary>
        public ulong NumMidiEffect {
            get {
                UIntPtr value = Style_numMidiEffect( this._cppObjPtr );
                return ( UIntPtr.Size == 4 ) ? value.ToUInt32() : value.ToUInt64(); 
            }
        }
 
		/// <summary>
		/// ベンダーを取得する
		/// </summary>
        public string Vendor {
            get {
                return Marshal.PtrToStringUni( Style_vendor( this._cppObjPtr ) );
            }
        }
        /// <summary>
        /// インダックスをもとに言語を取得する
        /// </summary>
        /// <param name="index">インデックス</param>
        /// <returns>ローカルIDで返す言語</returns>
        public int Language( ulong index ) {
            // The ulong index is cast to the native size_t before the call. Enumerate with i from
            // 0 while i is below NumLanguage. The result is returned as the raw int from native
            // code.
            return Style_language( this._cppObjPtr, (UIntPtr)index );
        }

        /// <summary>
        /// インデックスをもとにサウンドファイルに含まれる歌声シリーズを取得する
        /// </summary>
        /// <param name="index">インデックス</param>
        /// <returns>サウンドファイルに含まれる歌声シリーズ</returns>
        public string SingerGroup( ulong index ) {
            // Pair this with NumSingerGroup. The index is cast to size_t, and the returned pointer
            // is read as UTF-16 text.
            return Marshal.PtrToStringUni( Style_singerGroup( this._cppObjPtr, (UIntPtr)index ) );
        }

        /// <summary>
        /// インデックスをもとにサウンドファイル中に含まれる歌声音源IDを取得する
        /// </summary>
        /// <param name="index">インデックス</param>
        /// <returns>歌声音源ID</returns>
        public string SingerID( ulong index ) {
            // Pair this with NumSingerID. The returned pointer is read as UTF-16 text.
            return Marshal.PtrToStringUni( Style_singerID( this._cppObjPtr, (UIntPtr)index ) );
        }

        /// <summary>
        /// インデックスをもとにジャンルを取得する
        /// </summary>
        /// <param name="index">インデックス</param>
        /// <returns>ジャンル</returns>
        public string Genre( ulong index ) {
            // Pair this with NumGenre.
            return Marshal.PtrToStringUni( Style_genre( this._cppObjPtr, (UIntPtr)index ) );
        }

        /// <summary>
        /// インデックスをもとにサブジャンルを取得する
        /// </summary>
        /// <param name="index">インデックス</param>
        /// <returns>サブジャンル</returns>
        public string SubGenre( ulong index ) {
            // Pair this with NumSubGenre.
            return Marshal.PtrToStringUni( Style_subGenre( this._cppObjPtr, (UIntPtr)index ) );
        }

        /// <summary>
        /// インデックスをもとに色を取得する
        /// </summary>
        /// <param name="index">インデックス</param>
        /// <returns>色</returns>
        public string Color( ulong index ) {
            // Pair this with NumColor.
            return Marshal.PtrToStringUni( Style_color( this._cppObjPtr, (UIntPtr)index ) );
        }

        /// <summary>
        /// 指定したオーディオエフェクトをスタイルが含んでいるかどうか返す
        /// </summary>
        /// <param name="audioEffect">オーディオエフェクトのオブジェクト</param>
        /// <returns>含んでいる場合True</returns>
        public bool HasAudioEffect( AudioEffect audioEffect ) {
            // The cast uses AudioEffect's conversion to IntPtr, so only the effect's handle
            // reaches native code and the check is made there, not on the managed object. A null
            // argument is not guarded here.
            return Style_hasAudioEffect( this._cppObjPtr, (IntPtr)audioEffect );
        }

        /// <summary>
        /// 指定したMIDIエフェクトをスタイルが含んでいるかどうか返す
        /// </summary>
        /// <param name="midiEffect">MIDIエフェクトのオブジェクト</param>
        /// <returns>含んでいる場合True</returns>
        public bool HasMidiEffect( MidiEffect midiEffect ) {
            // Uses the same handle-based check as HasAudioEffect, but for MIDI effects.
            return Style_hasMidiEffect( this._cppObjPtr, (IntPtr)midiEffect );
        }

        /// <summary>
        /// 指定したスタイル中のオーディオエフェクトのインデックスから、オーディオエフェクトのオブジェクトを取得する
        /// </summary>
        /// <param name="index">インデックス</param>
        /// <returns>オーディオエフェクトのオブジェクト</returns>
        public AudioEffect AudioEffect( ulong index ) {
            // Each call builds a new AudioEffect wrapper from the returned handle, so repeated
            // calls with one index give distinct objects. Keep the index below NumAudioEffect.
            return new AudioEffect( Style_audioEffect( this._cppObjPtr, (UIntPtr)index ) );
        }

        /// <summary>
        /// 指定したスタイル中のMIDIエフェクトのインデックスから、MIDIエフェクトのオブジェクトを取得する
        /// </summary>
        /// <param name="index">インデックス</param>
        /// <returns>MIDIエフェクトのオブジェクト</returns>
        public MidiEffect MidiEffect( ulong index ) {
            // Builds a new MidiEffect wrapper on each call. Keep the index below NumMidiEffect.
            return new MidiEffect( Style_midiEffect( this._cppObjPtr, (UIntPtr)index ) );
        }

    }
}
