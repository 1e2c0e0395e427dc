/*
 * Exposes a native part-effect pointer as an Effect and adds a Parent lookup that asks the vmm
 * library for the owning part, giving null instead of a wrapper when no part pointer comes back.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;


namespace Ralleria.VOCALOID.VMM
{
    //! @brief パートエフェクト
    public class AudioEffect : Effect
    {
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr VIS_VMM_AudioEffect_parent(IntPtr effect);

        internal AudioEffect(IntPtr pEffect) : base(pEffect) { }
        public AudioEffect(AudioEffect effect) : base(effect) { }

        //! @brief 親
        //! @date    2015/07/02
        public PartBase Parent
        {
            get
            {
                var pPart = VIS_VMM_AudioEffect_parent(
                                    this._cppObjPtr);
                // The zero check comes before wrapping, so a missing parent yields null rather
                // than a PartBase built on an empty pointer.
                return (pPart != IntPtr.Zero)
                    ? new PartBase(pPart)
                    : null;
            }
        }
    }
}
