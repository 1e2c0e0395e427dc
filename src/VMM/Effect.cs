/*
 * Extends the shared effect wrapper with parameter access by index and a parameter membership
 * test, both passing the stored native pointer to vmm entry points. GetParameter wraps each
 * non-zero result in a new EffectParameter and turns a zero pointer into null, so two calls with
 * one index give two separate managed objects.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;


namespace Ralleria.VOCALOID.VMM
{
    //! @brief エフェクトの基本情報
    //! このオブジェクトは管理されたDLL側から作成/破棄できない
    //! Destroyメソッドも提供しない
    public class Effect : EffectBase
    {
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr VIS_VMM_Effect_parameter(IntPtr effect,
                                                    UIntPtr index);
        
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VIS_VMM_Effect_hasParameter(
                                                IntPtr effect,
                                                IntPtr effectParameter);

        internal Effect(IntPtr pEffect) : base(pEffect) { }
        public Effect(Effect effect) : base(effect) { }

        //! @brief インデックスで指定したパラメータ
        //! @date    2015/07/02
        public EffectParameter GetParameter(ulong index)
        {
            var pEffectParameter = VIS_VMM_Effect_parameter(
                                    this._cppObjPtr, 
                                    (UIntPtr)index);
            return (pEffectParameter != IntPtr.Zero)
                ? new EffectParameter(pEffectParameter)
                : null;
        }
        //! @brief 指定したエフェクトパラメータを保持しているか検出する
        //! @date    2015/07/02
        public bool HasParameter(EffectParameter parameter)
        {
            // The parameter's raw pointer is passed via the explicit IntPtr conversion, so the
            // native side decides membership from that pointer and not from managed wrapper
            // identity.
            return VIS_VMM_Effect_hasParameter(
                    this._cppObjPtr,
                    (IntPtr)parameter);
        }
    }
}
