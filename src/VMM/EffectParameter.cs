/*
 * Wraps a native effect-parameter pointer and adds a Parent lookup that returns the owning effect
 * as an Effect. Each read of Parent makes a fresh native call and builds a new wrapper, so two
 * reads give distinct managed objects.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;


namespace Ralleria.VOCALOID.VMM
{
    //! @brief パートエフェクトパラメータ
    //! パートエフェクト使用時に自動で作成されるパートエフェクトパラメータ
    //! パートエフェクトパラメータ使用後は不要なため、このクラスに対しては
    //! Destroyメソッドを提供しない
    public class EffectParameter : EffectParameterBase
    {
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr VIS_VMM_EffectParameter_parent(
                                                IntPtr effect);

        internal EffectParameter(IntPtr pEffectParameter) : base(pEffectParameter) { }
        public EffectParameter(EffectParameter effectParameter) : base(effectParameter) { }

        //! @brief 親
        //! @date    2015/07/02
        public Effect Parent
        {
            get
            {
                var pEffect = VIS_VMM_EffectParameter_parent(
                                    this._cppObjPtr);
                // A zero pointer yields null, so Effect's constructor, which throws on zero
                // through EffectBase, is never reached with it.
                return (pEffect != IntPtr.Zero)
                    ? new Effect(pEffect)
                    : null;
            }
        }
    }
}
