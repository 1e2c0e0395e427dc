/*
 * Makes a Parameter editable. The getters come from the Parameter base class, while each setter
 * sends the new value straight to a vsstyle export using the inherited native pointer. The
 * properties are declared with new, so they hide the base ones rather than override them. Setters
 * are reachable only through a reference typed as MutableParameter; a MutableParameter held as a
 * Parameter shows only the read side.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSStyle
{
    /// <summary>
    /// VOCALOID BOXのparameter情報。
    /// 普通の参照が入れば、constメソッドなのでMutableは外す。
    /// </summary>
    public class MutableParameter : Parameter
    {

        #region アンマネージ呼び出し
        /// <summary>
        /// MutableParameter型オブジェクトを破棄します。
        /// </summary>
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        static extern void MutableParameter_destroy(IntPtr mutableParameterHandle);

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr MutableParameter_parent(IntPtr mutableParameterHandle);

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr MutableParameter_next(IntPtr mutableParameterHandle);

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr MutableParameter_prev(IntPtr mutableParameterHandle);

        /// <summary>
        /// U1 reads a one-byte bool, and the name is marshalled as null-terminated UTF-16.
        /// </summary>
        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool MutableParameter_setName(IntPtr mutableParameterHandle, [In, MarshalAs(UnmanagedType.LPWStr)] string name);

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        static extern void MutableParameter_setValueInt(IntPtr mutableParameterHandle, Int32 value);

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        static extern void MutableParameter_setValueFloat(IntPtr mutableParameterHandle, float value);

        [DllImport("vsstyle", CallingConvention = CallingConvention.Cdecl)]
        static extern void MutableParameter_setValueString(IntPtr mutableParameterHandle, [In, MarshalAs(UnmanagedType.LPWStr)] string value);
        #endregion

        /// <summary>
        /// Used for pointers from native calls such as MutableEffect.AddParameter; the pointer goes
        /// straight to the Parameter constructor.
        /// </summary>
        internal MutableParameter(IntPtr pMutableParameter) : base(pMutableParameter)
        {
        }

        /// <summary>
        /// Parameterの参照からMutableな参照を作る。
        /// </summary>
        public MutableParameter(Parameter mutableParameter) : base(mutableParameter)
        {
        }

        /// <summary>
        /// 名前
        /// </summary>
        public new string Name
        {
            get
            {
                return base.Name;
            }

            set
            {
                // The bool result of MutableParameter_setName is not passed on, so the setter
                // itself reports nothing to the caller.
                MutableParameter_setName(_cppObjPtr, value);
            }

        }

        /// <summary>
        /// 整数値
        /// </summary>
        public new Int32 ValueInt
        {
            get
            {
                return base.ValueInt;
            }
            set
            {
                // The value is set natively with no range check here, and the getter reads it back
                // through Parameter.ValueInt.
                MutableParameter_setValueInt(_cppObjPtr, value);
            }
        }

        /// <summary>
        /// floatの値
        /// </summary>
        public new float ValueFloat
        {
            get
            {
                return base.ValueFloat;
            }
            set
            {
                // Passes the value as a 32-bit float; the getter reads it back through
                // Parameter.ValueFloat.
                MutableParameter_setValueFloat(this._cppObjPtr, value);
            }
        }

        /// <summary>
        /// 文字列
        /// </summary>
        public new string ValueString
        {
            get
            {
                return base.ValueString;
            }
            set
            {
                // The string is marshalled as null-terminated UTF-16 only for the duration of the
                // call.
                MutableParameter_setValueString(this._cppObjPtr, value);
            }
        }


    }
}
