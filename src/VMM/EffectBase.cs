/*
 * Holds a native effect pointer and reads the effect's ID, type and parameter count through vmm
 * entry points. Each instance gets its pointer either from a non-zero IntPtr or by copying another
 * wrapper's pointer, so copies share one native object, and nothing in this hierarchy releases it.
 * Derived classes read _cppObjPtr directly for their own native calls, and the explicit IntPtr
 * conversion lets it be passed to calls that take another object.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;


namespace Ralleria.VOCALOID.VMM
{
    //! @brief エフェクトの基本情報
    //! このオブジェクトは管理されたDLL側から作成/破棄できない
    //! Destroyメソッドも提供しない
    public class EffectBase
    {
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr VIS_VMM_EffectBase_id(
                                            IntPtr effect);

        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern VMMEffectType VIS_VMM_EffectBase_type(
                                            IntPtr effect);
        
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VMM_EffectBase_numParameters(
                                            IntPtr effect, 
                                            out UIntPtr numParameters);

        public static explicit operator IntPtr(EffectBase obj) => obj._cppObjPtr;
        /// <summary>
        /// Set once by a constructor; the IntPtr constructor refuses zero, and the copy constructor
        /// takes whatever the source holds.
        /// </summary>
        protected IntPtr _cppObjPtr = IntPtr.Zero;
        internal EffectBase(IntPtr pEffect)
        {
            if(pEffect == IntPtr.Zero)
                throw new ArgumentException("アンマネージオブジェクトではない");
            this._cppObjPtr = pEffect;
        }
        protected EffectBase(EffectBase effect)
        {
            if(effect == null)
                throw new ArgumentNullException("オブジェクトがnull");
            // Only the pointer is copied, not the native effect, so both wrappers refer to the
            // same native object.
            this._cppObjPtr = effect._cppObjPtr;
        }

        //! @brief エフェクトのID
        //! @date    2015/07/02
        public string ID
        {
            get
            {
                var pStr = VIS_VMM_EffectBase_id(
                                this._cppObjPtr);
                // PtrToStringUni copies UTF-16 text up to the first null character and returns
                // null for a zero pointer; nothing here frees the native buffer.
                return Marshal.PtrToStringUni(pStr);
            }
        }
        //! @brief エフェクトのタイプ
        //! @date    2015/07/02
        public VMMEffectType Type
        {
            get
            {
                return VIS_VMM_EffectBase_type(
                                this._cppObjPtr);
            }
        }
        //! @brief エフェクトに含まれているパラメータの総数
        //! @date    2015/07/02
        public ulong NumParameters
        {
            get
            {
                var numParameters = UIntPtr.Zero;
                var ret = VIS_VMM_EffectBase_numParameters(
                            this._cppObjPtr,
                            out numParameters);
                // A failed native call and an effect with no parameters both come out as 0, so
                // callers cannot tell them apart from this value.
                if(!ret)
                    return 0;
                // The conversion follows pointer size: in a 64-bit process UIntPtr.Size is 8, so a
                // native count of 5 is read with ToUInt64 and returned as 5; in a 32-bit process
                // ToUInt32 is used and widened to ulong.
                return (UIntPtr.Size==4)
                    ? (ulong)numParameters.ToUInt32()
                    : (ulong)numParameters.ToUInt64();
            }
        }
    }
}
