/*
 * Wraps a native style manager, which StyleManagerIF creates. The native handle is kept in
 * _cppObjPtr, and reads, counts and index lookups go to vsstyle exports. Each returned pointer is
 * wrapped in a Style, UserStyle or MutableStyle, or becomes null when it is zero. GetAllStyles
 * walks the system indices and then the user indices through the count properties, and
 * SearchStyleByWordWithStyleList filters such a list by name without any native call. Destroy
 * releases the native object and zeroes the handle, so later calls pass a zero handle to the
 * library.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSStyle {
    /// <summary>
    /// VSStyle StyleManagerクラス
    /// </summary>
    public class StyleManager {

        #region インポート

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern void StyleManager_destroy( IntPtr styleManagerHandle );

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern VSStyleError StyleManager_readSystemStyles( IntPtr styleManagerHandle );

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern VSStyleError StyleManager_readUserStyles( IntPtr styleManagerHandle );

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern UIntPtr StyleManager_numSystemStyle( IntPtr styleManagerHandle );

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr StyleManager_systemStyle( IntPtr styleManagerHandle, UIntPtr size_t_index );

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern UIntPtr StyleManager_numUserStyle( IntPtr styleManagerHandle );

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr StyleManager_userStyle( IntPtr styleManagerHandle, UIntPtr size_t_index );

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr StyleManager_createMutableStyle( IntPtr styleManagerHandle );

        #endregion

        /// <summary>
        /// Gives the raw handle, which is IntPtr.Zero after Destroy.
        /// </summary>
        public static explicit operator IntPtr ( StyleManager obj ) {
            return obj._cppObjPtr;
        }

        protected IntPtr _cppObjPtr = IntPtr.Zero;

        /// <summary>
        /// A zero pointer is rejected here, so a new manager always starts with a non-zero handle.
        /// </summary>
        internal StyleManager( IntPtr pStyleManager ) {
            if ( pStyleManager == IntPtr.Zero ) {
                throw new ArgumentException( "アンマネージオブジェクトではない" );
            }
            this._cppObjPtr = pStyleManager;
        }

        /// <summary>
        /// スタイルマネージャを破棄する
        /// </summary>
        public void Destroy() {
            StyleManager_destroy( this._cppObjPtr );
            // Zeroing the handle means a second Destroy passes zero to the native destroy, not the
            // freed pointer.
            this._cppObjPtr = IntPtr.Zero;
        }

        /// <summary>
        /// システムスタイルを読み込む
        /// </summary>
        public VSStyleError ReadSystemStyles() {
            return StyleManager_readSystemStyles( this._cppObjPtr );
        }

        /// <summary>
        /// ユーザスタイルを読み込む
        /// </summary>
        public VSStyleError ReadUserStyles() {
            return StyleManager_readUserStyles( this._cppObjPtr );
        }

        /// <summary>
        /// システムスタイルの数を取得する
        /// </summary>
        public ulong NumSystemStyle {
            get {
                UIntPtr value = StyleManager_numSystemStyle( this._cppObjPtr );
                // Both branches give the same count widened to ulong. ToUInt32 is used only when
                // pointers are 4 bytes, because it throws on a value above uint.MaxValue.
                return ( UIntPtr.Size == 4 ) ? value.ToUInt32() : value.ToUInt64();
            }
        }

        /// <summary>
        /// ユーザスタイルの数を取得する
        /// </summary>
        public ulong NumUserStyle {
            get {
                UIntPtr value = StyleManager_numUserStyle( this._cppObjPtr );
                return ( UIntPtr.Size == 4 ) ? value.ToUInt32() : value.ToUInt64();
            }
        }

        /// <summary>
        /// インデックスをもとにシステムスタイルを取得する
        /// </summary>
        public Style SystemStyle( ulong index ) {
            IntPtr ptr = StyleManager_systemStyle( this._cppObjPtr, (UIntPtr)index );
            // A zero pointer becomes null, and GetAllStyles skips such entries.
            return ( ptr == IntPtr.Zero ) ? null : new Style( ptr );
        }

        /// <summary>
        /// インデックスをもとにユーザスタイルを取得する
        /// </summary>
        public UserStyle UserStyle( ulong index ) {
            IntPtr ptr = StyleManager_userStyle( this._cppObjPtr, (UIntPtr)index );
            return ( ptr == IntPtr.Zero ) ? null : new UserStyle( ptr );
        }

        /// <summary>
        /// システムスタイルとユーザスタイルをすべて取得する
        /// </summary>
        public List<Style> GetAllStyles() {
            List<Style> styles = new List<Style>();
            // The loop condition calls the native count again on every pass. Styles that come back
            // null are left out, so the list can be shorter than the two counts added together.
            for ( ulong i = 0; i < this.NumSystemStyle; i++ ) {
                Style style = SystemStyle( i );
                if ( style != null ) {
                    styles.Add( style );
                }
            }
            for ( ulong i = 0; i < this.NumUserStyle; i++ ) {
                Style style = UserStyle( i );
                if ( style != null ) {
                    styles.Add( style );
                }
            }
            return styles;
        }

        /// <summary>
        /// 空白で区切った語をすべて名前に含むスタイルを、指定したリストから探す
        /// </summary>
        public List<Style> SearchStyleByWordWithStyleList( List<Style> styleList, string searchWord ) {
            if ( styleList == null || searchWord == null ) {
                // A null argument gives null, not an empty list.
                return null;
            }
            string[] words = searchWord.ToLower().Replace( "\u3000", " " ).Trim().Split( ' ' );
            return styleList.FindAll( style => {
                // Null list entries and styles without a name never match.
                string name = style?.Name?.ToLower();
                return name != null && Array.TrueForAll( words, word => name.Contains( word ) );
            } );
        }

        /// <summary>
        /// 編集可能なスタイルを生成する
        /// </summary>
        public MutableStyle CreateMutableStyle() {
            IntPtr ptr = StyleManager_createMutableStyle( this._cppObjPtr );
            return ( ptr == IntPtr.Zero ) ? null : new MutableStyle( ptr );
        }
    }
}
