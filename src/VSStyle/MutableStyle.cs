/*
 * Wraps a native editable style from the vsstyle library. Each member passes the handle held in
 * the inherited _cppObjPtr to a Cdecl export, with strings marshalled as UTF-16. The name setter
 * and the Add methods go straight to the native call, and the Add methods return its bool. The
 * Insert, Save and Overwrite calls get a native pointer back and wrap it in a new managed object,
 * or give null when it is zero. Save and Overwrite also return the native error code through their
 * ref argument.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSStyle {
    /// <summary>
    /// VSStyle 編集可能なStyleクラス
    /// </summary>
    public class MutableStyle : Style {

        #region インポート

        /// <summary>
        /// U1 reads the native result as a one-byte bool. The default marshalling of bool is the
        /// four-byte Win32 BOOL.
        /// </summary>
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        [return:MarshalAs(UnmanagedType.U1)]
        private static extern bool MutableStyle_setName( IntPtr mutableStyleHandle, [In, MarshalAs(UnmanagedType.LPWStr)] string name );

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        [return:MarshalAs(UnmanagedType.U1)]
        private static extern bool MutableStyle_addGenre( IntPtr mutableStyleHandle, [In, MarshalAs(UnmanagedType.LPWStr)] string genre );

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        [return:MarshalAs(UnmanagedType.U1)]
        private static extern bool MutableStyle_addSubGenre( IntPtr mutableStyleHandle, [In, MarshalAs(UnmanagedType.LPWStr)] string subGenre );

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        [return:MarshalAs(UnmanagedType.U1)]
        private static extern bool MutableStyle_addColor( IntPtr mutableStyleHandle, [In, MarshalAs(UnmanagedType.LPWStr)] string color );

        /// <summary>
        /// The index is passed as UIntPtr so its width matches size_t in both 32-bit and 64-bit
        /// processes.
        /// </summary>
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr MutableStyle_insertAudioEffect( IntPtr mutableStyleHandle, UIntPtr size_t_index, [In, MarshalAs(UnmanagedType.LPWStr)] string id );

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr MutableStyle_insertMidiEffect( IntPtr mutableStyleHandle, UIntPtr size_t_index, [In, MarshalAs(UnmanagedType.LPWStr)] string id );

        /// <summary>
        /// The native side writes its error code into the caller's variable, and the pointer it
        /// returns becomes the UserStyle.
        /// </summary>
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr MutableStyle_save( IntPtr mutableStyleHandle, [MarshalAs(UnmanagedType.U1)] bool prettify, ref VSStyleError error );

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr MutableStyle_overwrite( IntPtr mutableStyleHandle, [In, MarshalAs(UnmanagedType.LPWStr)] string id, [MarshalAs(UnmanagedType.U1)] bool prettify, ref VSStyleError error );

        #endregion

        /// <summary>
        /// Wraps a pointer handed out by the native library, for example from
        /// StyleManager.CreateMutableStyle.
        /// </summary>
        internal MutableStyle( IntPtr pMutableStyle ) : base( pMutableStyle ) {
        }

        public MutableStyle( MutableStyle mutableStyle ) : base( mutableStyle ) {
        }

        /// <summary>
        /// スタイルの名前
        /// </summary>
        public new string Name {
            get {
                return base.Name;
            }
            set {
                // The native bool is discarded, so a caller can only tell whether the name took by
                // reading Name back through Style.
                MutableStyle_setName( this._cppObjPtr, value );
            }
        }

        /// <summary>
        /// ジャンルを追加する
        /// </summary>
        public bool AddGenre( string genre ) {
            return MutableStyle_addGenre( this._cppObjPtr, genre );
        }

        /// <summary>
        /// サブジャンルを追加する
        /// </summary>
        public bool AddSubGenre( string subGenre ) {
            return MutableStyle_addSubGenre( this._cppObjPtr, subGenre );
        }

        /// <summary>
        /// 色を追加する
        /// </summary>
        public bool AddColor( string color ) {
            return MutableStyle_addColor( this._cppObjPtr, color );
        }

        /// <summary>
        /// 指定位置にオーディオエフェクトを挿入する
        /// </summary>
        public MutableAudioEffect InsertAudioEffect( ulong index, string id ) {
            // The explicit conversion throws OverflowException in a 32-bit process when index
            // exceeds uint.MaxValue.
            IntPtr ptr = MutableStyle_insertAudioEffect( this._cppObjPtr, (UIntPtr)index, id );
            // A zero pointer from the native side becomes null instead of a wrapper.
            return ( ptr == IntPtr.Zero ) ? null : new MutableAudioEffect( ptr );
        }

        /// <summary>
        /// 指定位置にMIDIエフェクトを挿入する
        /// </summary>
        public MutableMidiEffect InsertMidiEffect( ulong index, string id ) {
            IntPtr ptr = MutableStyle_insertMidiEffect( this._cppObjPtr, (UIntPtr)index, id );
            return ( ptr == IntPtr.Zero ) ? null : new MutableMidiEffect( ptr );
        }

        /// <summary>
        /// ユーザスタイルとして保存する
        /// </summary>
        public UserStyle Save( bool prettify, ref VSStyleError error ) {
            IntPtr ptr = MutableStyle_save( this._cppObjPtr, prettify, ref error );
            // Callers should check both the null result and the error code that the native call
            // filled in.
            return ( ptr == IntPtr.Zero ) ? null : new UserStyle( ptr );
        }

        /// <summary>
        /// 指定IDのユーザスタイルに上書き保存する
        /// </summary>
        public UserStyle Overwrite( string id, bool prettify, ref VSStyleError error ) {
            // Same as Save, but the native call is given the id of the user style to write over.
            IntPtr ptr = MutableStyle_overwrite( this._cppObjPtr, id, prettify, ref error );
            return ( ptr == IntPtr.Zero ) ? null : new UserStyle( ptr );
        }
    }
}
