/*
 * Base wrapper for native part objects. It stores one native pointer, rejects a zero pointer or a
 * null source on construction, and asks the vmm library for the part's type and whether the part
 * can currently be changed. Derived classes read the protected pointer to make their own native
 * calls, and the explicit IntPtr conversion hands it to other code. No method here frees the
 * native part.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM
{
    public class PartBase
    {
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        private static extern VMMPartType VIS_VMM_PartBase_type(
            IntPtr part);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_PartBase_isMutable(
            IntPtr part);

#region PartBase

        /// <summary>
        /// PartBaseをVIS_VMM/PartBase型に明示的にキャストする。
        /// C#では、基本型から派生型へはimplicit型変換が使用できるが、
        /// 派生型から基本型へはexplicit型変換を使用する必要がある。
        /// </summary>
        /// <param name="obj">PartBase（またはその派生型）</param>
        /// <returns>PartBaseとしてのアンマネージドC++オブジェクトへの参照</returns>
        public static explicit operator IntPtr(PartBase obj)
        {
            return obj._cppObjPtr;
        }

        /// <summary>
        /// Protected so that derived classes can pass it to their own native calls.
        /// </summary>
        protected IntPtr _cppObjPtr = IntPtr.Zero; 

        internal PartBase(
            IntPtr pPart)
        {
            if (pPart == IntPtr.Zero)
            {
                throw new ArgumentException("アンマネージオブジェクトではない");
            }

            this._cppObjPtr = pPart;
        }

        protected PartBase(
            PartBase part)
        {
            if (part == null)
            {
                throw new ArgumentNullException("オブジェクトがnull");
            }

            // Only the pointer is copied, so both wrappers refer to the same native part and no
            // native call is made.
            this._cppObjPtr = part._cppObjPtr;
        }

        /// <summary>
        /// PartBaseのタイプを取得する。
        /// タイプが不明であったり失敗した場合VMMPartTypeのUnknownを返す。
        /// </summary>
        public VMMPartType Type
        {
            get {
                return VIS_VMM_PartBase_type(_cppObjPtr);
            }
        }

        /// <summary>
        /// PartBaseの状態をチェックする。
        /// </summary>
        /// <returns>変更可能な状態であればtrueを返す。相反するmutable操作が有効な場合や、
        ///          変更不可能な状態（component内など）場合はfalseを返す。</returns>
        public bool IsMutable
        {
            // Reads the native state on every access, so the value can change between reads while
            // a conflicting mutable operation is active.
            get {
                return VIS_VMM_PartBase_isMutable(_cppObjPtr);
            }
        }

#endregion //PartBase

    }
}
