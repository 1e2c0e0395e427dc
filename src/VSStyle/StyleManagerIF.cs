/*
 * Creates the native style manager from an application id and the system and user style folders.
 * It returns the native error code through the out argument, and gives null instead of a
 * StyleManager when the native side returns a zero pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSStyle {
    /// <summary>
    /// VSStyle StyleManager生成クラス
    /// </summary>
    public static class StyleManagerIF {

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr StyleManager_create( [In, MarshalAs(UnmanagedType.LPWStr)] string appID,
                                                          [In, MarshalAs(UnmanagedType.LPWStr)] string sysStyleDir,
                                                          [In, MarshalAs(UnmanagedType.LPWStr)] string userStyleDir,
                                                          out VSStyleError error );

        /// <summary>
        /// スタイルマネージャを生成する
        /// </summary>
        public static StyleManager CreateStyleManager( string appID, string sysStyleDir, string userStyleDir, out VSStyleError error ) {
            IntPtr ptr = StyleManager_create( appID, sysStyleDir, userStyleDir, out error );
            return ( ptr == IntPtr.Zero ) ? null : new StyleManager( ptr );
        }
    }
}
