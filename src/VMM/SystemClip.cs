/*
 * Clip subclass that adds only constructors: one wraps a native pointer, the other shares another
 * SystemClip's pointer.
 */
using System;
using System.Collections.Concurrent;


namespace Ralleria.VOCALOID.VMM
{
    //! @brief 作成済みのクリップ(プリセットなど)
    public class SystemClip : Clip
    {
        internal SystemClip(IntPtr pSystemClip) : base(pSystemClip) { }
        public SystemClip(SystemClip systemClip) : base(systemClip) { }
    }
}
