/*
 * Wraps one native Lua thread created by LuaController.CreateLuaThread and exposes its lifecycle.
 * Start begins execution without blocking, Cancel requests a stop and Join waits for completion,
 * while IsDone, isCancelled and Joinable report state. Each property makes a fresh native call on
 * every read, so values reflect the native thread at that moment rather than a cached copy. The
 * native object is released by Dispose, or by the finalizer when Dispose was not called.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VLC
{
    public class LuaThread
    {
        [DllImport("vlc", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VLC_LuaThread_start(
            IntPtr cppobjptr
        );

        [DllImport("vlc", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_VLC_LuaThread_cancel(
            IntPtr cppobjptr
        );
        [DllImport("vlc", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VLC_LuaThread_isDone(
            IntPtr cppobjptr
        );

        [DllImport("vlc", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VLC_LuaThread_isCancelled(
            IntPtr cppobjptr
        );

        [DllImport("vlc", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_VLC_LuaThread_join(
            IntPtr cppobjptr
        );

        [DllImport("vlc", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VLC_LuaThread_joinable(
            IntPtr cppobjptr
        );

        [DllImport("vlc", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_VLC_LuaThread_destroy(
            IntPtr cppobjptr
        );

        [DllImport("vlc", CallingConvention = CallingConvention.Cdecl)]
        private static extern VLCResult VIS_VLC_LuaThread_lastError(
            IntPtr cppobjptr
        );

        /// <summary>
        /// LuaThreadをVIS_VLC/LuaThread型に明示的にキャストする。
        /// C#では、基本型から派生型へはimplicit型変換が使用できるが、
        /// 派生型から基本型へはexplicit型変換を使用する必要がある。
        /// </summary>
        /// <param name="obj">LuaThread（またはその派生型）</param>
        /// <returns>LuaThreadとしてのアンマネージドC++オブジェクトへの参照</returns>
        public static explicit operator IntPtr(LuaThread obj)
        {
            return obj._cppObjPtr;
        }

        /// <summary>
        /// Holds the native thread pointer: every constructed instance starts with a non-zero
        /// value, and Dispose resets it to zero.
        /// </summary>
        private IntPtr _cppObjPtr = IntPtr.Zero; 

        internal LuaThread(
            IntPtr pLuaThread)
        {
            // Zero is rejected here; both CreateLuaThread overloads already turn a zero native
            // result into null before calling this constructor.
            if (pLuaThread == IntPtr.Zero)
            {
                throw new ArgumentException("アンマネージオブジェクトではない");
            }

            this._cppObjPtr = pLuaThread;
        }

        /// <summary>
        /// Suppressing finalization stops the finalizer from destroying the native thread a second
        /// time. After this call, other members pass IntPtr.Zero to the native library.
        /// </summary>
        public void Dispose()
        {
            VIS_VLC_LuaThread_destroy(_cppObjPtr);
            _cppObjPtr = IntPtr.Zero;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only reached when Dispose was skipped, because Dispose suppresses finalization.
        /// </summary>
        ~LuaThread()
        {
            VIS_VLC_LuaThread_destroy(_cppObjPtr);
            _cppObjPtr = IntPtr.Zero;
        }

        /// <summary>
        /// LuaThreadの完了状態を取得する。
        /// </summary>
        /// <returns>LuaThreadの完了状態</returns>
        public bool IsDone
        {
            get {
                return VIS_VLC_LuaThread_isDone(_cppObjPtr);
            }
        }

        /// <summary>
        /// LuaThreadのキャンセル状態を取得する。
        /// </summary>
        /// <returns>LuaThreadのキャンセル状態</returns>
        public bool isCancelled
        {
            get {
                return VIS_VLC_LuaThread_isCancelled(_cppObjPtr);
            }
        }
        /// <summary>
        /// LuaThreadの動作状態を取得する。
        /// </summary>
        /// <returns>LuaThreadの動作状態</returns>
        public bool Joinable
        {
            get {
                return VIS_VLC_LuaThread_joinable(_cppObjPtr);
            }
        }

        /// <summary>
        /// LuaThreadの最終エラー情報を取得する。
        /// 有効な情報が不明であったり失敗した場合unknown値を返す。
        /// </summary>
        public VLCResult LastError
        {
            get {
                return VIS_VLC_LuaThread_lastError(_cppObjPtr);
            }
        }

        /// <summary>
        /// LuaThreadを実行中にする（完了するまでブロックしない）
        /// </summary>
        /// <returns>成功した場合true。失敗した場合false。エラー情報を参照可。</returns>
        public bool Start()
        {
            // Returns as soon as the native call does. Pair it with IsDone polling or Join to
            // learn when the script has finished, and read LastError when this returns false.
            return VIS_VLC_LuaThread_start(_cppObjPtr);
        }
        
        /// <summary>
        /// LuaThreadの実行をキャンセルする
        /// </summary>
        public void Cancel()
        {
            // Returns nothing, so the outcome can only be observed afterwards through isCancelled,
            // IsDone or LastError.
            VIS_VLC_LuaThread_cancel(_cppObjPtr);
        }

        /// <summary>
        /// LuaThreadの完了を待つ
        /// </summary>
        public void Join()
        {
            // Per the summary, the calling thread waits inside this native call until the Lua
            // thread completes.
            VIS_VLC_LuaThread_join(_cppObjPtr);
        }
    }
}
