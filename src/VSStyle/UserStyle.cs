/*
 * Wraps a native user style, adding to Style only Remove, which passes the inherited handle to the
 * native remove export and returns its error code unchanged.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSStyle {
    /// <summary>
    /// VSStyle UserStyleクラス
    /// </summary>
    public class UserStyle : Style {

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern VSStyleError UserStyle_remove( IntPtr userStyleHandle );

        internal UserStyle( IntPtr pUserStyle ) : base( pUserStyle ) {
        }

        public UserStyle( UserStyle userStyle ) : base( userStyle ) {
        }

        /// <summary>
        /// ユーザスタイルを削除する
        /// </summary>
        public VSStyleError Remove() {
            return UserStyle_remove( this._cppObjPtr );
        }
    }
}
