/*
 * Owns the native Lua controller interface object, creating it in the constructor and destroying
 * it in Dispose or, if Dispose was not called, in the finalizer. A caller typically opens a script
 * directory with Open, creates named controllers with CreateController, and runs threads through
 * them. Each controller is then handed back to DestroyController, and finally this object is
 * disposed. Every method passes the one stored handle to a matching C entry point in the vlc
 * library, and failures come back as false or null with details in LastError.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VLC
{
    public class LuaControllerIF : IDisposable
    {
        public const string LuaModuleName = "vlc.dll";

        [DllImport("vlc", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VLC_LuaControllerIF_create();

        [DllImport("vlc", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_VLC_LuaControllerIF_destroy(
            IntPtr cppobjptr
        );

        /// <summary>
        /// The native bool is marshalled as a single byte (U1), so only that byte decides true or
        /// false.
        /// </summary>
        [DllImport("vlc", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VLC_LuaControllerIF_open(
            IntPtr cppobjptr,
            [In][MarshalAs(UnmanagedType.LPWStr)] String dirPath
        );

        [DllImport("vlc", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VLC_LuaControllerIF_createController(
            IntPtr cppobjptr,
            [In][MarshalAs(UnmanagedType.LPWStr)] String appID
        );

        [DllImport("vlc", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_VLC_LuaControllerIF_destroyController(
            IntPtr cppobjptr,
            IntPtr controller
        );

        [DllImport("vlc", CallingConvention = CallingConvention.Cdecl)]
        private static extern VLCResult VIS_VLC_LuaControllerIF_lastError(
            IntPtr cppobjptr
        );

        /// <summary>
        /// LuaControllerIFをVIS_VLC/LuaControllerIF型に明示的にキャストする。
        /// C#では、基本型から派生型へはimplicit型変換が使用できるが、
        /// 派生型から基本型へはexplicit型変換を使用する必要がある。
        /// </summary>
        /// <param name="obj">LuaControllerIF（またはその派生型）</param>
        /// <returns>LuaControllerIFとしてのアンマネージドC++オブジェクトへの参照</returns>
        public static explicit operator IntPtr(LuaControllerIF obj)
        {
            return obj._cppObjPtr;
        }

        /// <summary>
        /// Reset to zero after destruction, so later calls pass IntPtr.Zero instead of the old
        /// pointer.
        /// </summary>
        private IntPtr _cppObjPtr = IntPtr.Zero; 

        public LuaControllerIF()
        {
            _cppObjPtr = VIS_VLC_LuaControllerIF_create();
        }

        /// <summary>
        /// Suppressing finalization after the native destroy keeps the finalizer from destroying
        /// the same object a second time.
        /// </summary>
        public void Dispose()
        {
            VIS_VLC_LuaControllerIF_destroy(_cppObjPtr);
            _cppObjPtr = IntPtr.Zero;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs only when Dispose was not called, since Dispose suppresses finalization; it
        /// releases the native object when the wrapper is garbage collected.
        /// </summary>
        ~LuaControllerIF()
        {
            VIS_VLC_LuaControllerIF_destroy(_cppObjPtr);
            _cppObjPtr = IntPtr.Zero;
        }

        /// <summary>
        /// LuaControllerIFの最終エラー情報を取得する。
        /// 有効な情報が不明であったり失敗した場合unknown値を返す。
        /// </summary>
        public VLCResult LastError
        {
            get {
                return VIS_VLC_LuaControllerIF_lastError(_cppObjPtr);
            }
        }

        /// <summary>
        /// lua言語によるスクリプトの実行を可能にする。
        /// </summary>
        /// <param name="dirPath">スクリプトを格納するディレクトリへのパス</param>
        /// <returns>スクリプトの許可に失敗した場合はfalse。そうでなければtrue</returns>  
        public bool Open(string dirPath)
        {
            return VIS_VLC_LuaControllerIF_open(_cppObjPtr, dirPath);
        }

        /// <summary>
        /// LuaControllerを作成する。
        /// </summary>
        /// <param name="appID">luaスクリプトを実行するアプリケーション名（vocaloid5）</param>
        /// <returns>作成に失敗した場合nullを返す。エラー情報を参照可。</returns> 
        public LuaController CreateController(string appID)
        {
            // appID is marshalled as a UTF-16 string. A zero pointer means creation failed and
            // becomes null here, so the LuaController constructor's ArgumentException is never
            // reached from this path.
            IntPtr ptr = VIS_VLC_LuaControllerIF_createController(_cppObjPtr, appID);
            return ptr == IntPtr.Zero ? null : new LuaController(ptr);
        }

        /// <summary>
        /// LuaControllerを廃棄する。
        /// </summary>
        /// <param name="controller">廃棄対象のLuaController</param>
        public void DestroyController(LuaController controller)
        {
            // The explicit IntPtr conversion reads a field of the controller, so a null controller
            // is ignored here instead of throwing NullReferenceException.
            if(controller is null)
            {
                return;
            }
            // The LuaController wrapper keeps its stored pointer after this call, so callers must
            // stop using it once it has been destroyed.
            VIS_VLC_LuaControllerIF_destroyController(_cppObjPtr, (IntPtr)controller);
        }
    }
}
