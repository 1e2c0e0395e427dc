/*
 * Wraps a native Lua controller handle and asks the native library to create Lua threads bound to
 * either a MIDI part or a single note. An instance is built only from a non-zero pointer, which
 * LuaControllerIF.CreateController supplies. Each CreateLuaThread overload forwards the stored
 * handle, the script path and the target's native pointer, then wraps a non-zero result in a
 * LuaThread. A null return means the native call failed, and LastError can then be read for the
 * reason. The class never frees its handle; LuaControllerIF.DestroyController does that.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VLC
{
    public class LuaController
    {
        [DllImport("vlc", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VLC_LuaController_createLuaThread_MidiPart(
            IntPtr cppobjptr,
            [In][MarshalAs(UnmanagedType.LPWStr)] String scriptPath,
            IntPtr targetIMidiPart);

        [DllImport("vlc", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VLC_LuaController_createLuaThread_Note(
            IntPtr cppobjptr,
            [In][MarshalAs(UnmanagedType.LPWStr)] String scriptPath,
            IntPtr targetINote);

        [DllImport("vlc", CallingConvention = CallingConvention.Cdecl)]
        private static extern VLCResult VIS_VLC_LuaController_lastError(
            IntPtr cppobjptr
        );

        /// <summary>
        /// LuaControllerをVIS_VLC/LuaController型に明示的にキャストする。
        /// C#では、基本型から派生型へはimplicit型変換が使用できるが、
        /// 派生型から基本型へはexplicit型変換を使用する必要がある。
        /// </summary>
        /// <param name="obj">LuaController（またはその派生型）</param>
        /// <returns>LuaControllerとしてのアンマネージドC++オブジェクトへの参照</returns>
        public static explicit operator IntPtr(LuaController obj)
        {
            // A null obj throws NullReferenceException here, which is why DestroyController checks
            // for null before converting.
            return obj._cppObjPtr;
        }

        /// <summary>
        /// Set once in the constructor and never changed afterwards.
        /// </summary>
        private IntPtr _cppObjPtr = IntPtr.Zero; 

        internal LuaController(
            IntPtr pLuaController)
        {
            // Rejecting zero keeps every LuaController holding a non-zero pointer, so a failed
            // creation surfaces as null from CreateController rather than as an empty wrapper.
            if (pLuaController == IntPtr.Zero)
            {
                throw new ArgumentException("アンマネージオブジェクトではない");
            }

            this._cppObjPtr = pLuaController;
        }

        /// <summary>
        /// LuaControllerの最終エラー情報を取得する。
        /// 有効な情報が不明であったり失敗した場合unknown値を返す。
        /// </summary>
        public VLCResult LastError
        {
            get {
                return VIS_VLC_LuaController_lastError(_cppObjPtr);
            }
        }

        /// <summary>
        /// LuaControllerにスレッドの作成を依頼する
        /// </summary>
        /// <param name="scriptPath">作成するスレッドで実行するlua script</param>
        /// <param name="targetMidiPart">luaによって操作されるMidipart</param>
        /// <returns>作成に失敗した場合nullを返す。エラー情報を参照可。</returns> 
        public LuaThread CreateLuaThread(string scriptPath, Ralleria.VOCALOID.VSM.WIVSMMidiPart targetMidiPart)
        {
            // The script path is marshalled as a UTF-16 wide string, and the target part goes
            // through its explicit IntPtr conversion.
            IntPtr ptr = VIS_VLC_LuaController_createLuaThread_MidiPart(_cppObjPtr, scriptPath, (IntPtr)targetMidiPart);
            return ptr == IntPtr.Zero ? null : new LuaThread(ptr);
        }

        /// <summary>
        /// LuaControllerにスレッドの作成を依頼する
        /// </summary>
        /// <param name="scriptPath">作成するスレッドで実行するlua script</param>
        /// <param name="targetNote">luaによって操作されるNote</param>
        /// <returns>作成に失敗した場合nullを返す。エラー情報を参照可。</returns> 
        public LuaThread CreateLuaThread(string scriptPath, Ralleria.VOCALOID.VSM.WIVSMNote targetNote)
        {
            IntPtr ptr = VIS_VLC_LuaController_createLuaThread_Note(_cppObjPtr, scriptPath, (IntPtr)targetNote);
            return ptr == IntPtr.Zero ? null : new LuaThread(ptr);
        }
    }
}
