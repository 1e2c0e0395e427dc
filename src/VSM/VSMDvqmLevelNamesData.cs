/*
 * 拡張DVQM用のレベル名を表現するデータクラス
 */

using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM
{
    /// <summary>
    /// 拡張DVQM用のレベル名を表現するデータクラス
    /// </summary>
    public class VSMDvqmLevelNamesData : IDisposable
    {
        /// <summary>
        /// Native entry points; each call after create takes the handle that create returned as its
        /// first argument.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_VSMDvqmLevelNamesDataWrap_create();
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_VSM_VSMDvqmLevelNamesDataWrap_destroy(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool VIS_VSM_VSMDvqmLevelNamesDataWrap_addLevelName(IntPtr cppobjptr, [In, MarshalAs(UnmanagedType.LPWStr)] string levelName);

        /// <summary>
        /// アンマネージオブジェクトへの参照
        /// </summary>
        public static explicit operator IntPtr(VSMDvqmLevelNamesData obj)
        {
            // Hands out the raw handle so other code can pass this object to native calls; this
            // instance still destroys it later.
            return obj._cppObjPtr;
        }
        /// <summary>
        /// Native handle set in the constructor and set back to zero once Dispose or the finalizer
        /// has destroyed it.
        /// </summary>
        private IntPtr _cppObjPtr = IntPtr.Zero;

        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public VSMDvqmLevelNamesData()
        {
            // This instance owns the native object and releases it in Dispose or, if Dispose is
            // never called, in the finalizer.
            _cppObjPtr = VIS_VSM_VSMDvqmLevelNamesDataWrap_create();
        }

        /// <summary>
        /// デストラクタ(IDisposable実装)
        /// </summary>
        public void Dispose()
        {
            VIS_VSM_VSMDvqmLevelNamesDataWrap_destroy(_cppObjPtr);
            _cppObjPtr = IntPtr.Zero;
            // The handle is already destroyed, so the finalizer must not destroy it a second time.
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// デストラクタ
        /// </summary>
        ~VSMDvqmLevelNamesData()
        {
            VIS_VSM_VSMDvqmLevelNamesDataWrap_destroy(_cppObjPtr);
            _cppObjPtr = IntPtr.Zero;
        }

        /// <summary>
        /// レベル名の追加
        /// </summary>
        /// <param name="levelName">レベル名</param>
        /// <returns>true...正常終了、false...異常終了</returns>
        public bool AddLevelName(string levelName)
        {
            // The name is passed as a UTF-16 string, and the native bool comes back as a single
            // byte, where true means success.
            return VIS_VSM_VSMDvqmLevelNamesDataWrap_addLevelName(
                _cppObjPtr, levelName);
        }
    }
}
