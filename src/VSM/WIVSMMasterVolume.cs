/*
 * Wraps a native master-volume object, whose pointer is held by the base WIVSMVolume, and adds
 * navigation to neighbouring master volumes and the owning sequence. Each navigation property asks
 * the native library for a pointer. It wraps a non-zero result in a fresh object and returns null
 * for zero, so identity rests on the pointer comparison in Equals rather than on reference.
 */
namespace Ralleria.VOCALOID.VSM
{
    using System;
    using System.Runtime.InteropServices;

    public class WIVSMMasterVolume : WIVSMVolume
    {
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMMasterVolume_next(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMMasterVolume_parent(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMMasterVolume_prev(IntPtr cppobjptr);

        public static explicit operator IntPtr(WIVSMMasterVolume obj)
        {
            return obj._cppObjPtr;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            // Uses as, so the object is equal only to another WIVSMMasterVolume with the same
            // native pointer; a plain WIVSMVolume wrapping that pointer is not equal.
            WIVSMMasterVolume volume = obj as WIVSMMasterVolume;
            return ((volume != null) && (_cppObjPtr == volume._cppObjPtr));
        }

        public override int GetHashCode()
        {
            // The hash comes from the pointer alone, so wrappers that Equals treats as equal hash
            // alike.
            return (int) _cppObjPtr.ToInt64();
        }

        internal WIVSMMasterVolume(IntPtr pMasterVolume) : base(pMasterVolume)
        {
        }

        public WIVSMSequence Parent
        {
            get
            {
                IntPtr a = VIS_VSM_WIVSMMasterVolume_parent(_cppObjPtr);
                return (a != IntPtr.Zero) ? new WIVSMSequence(a, false) : null;
            }
        }

        public WIVSMMasterVolume Next
        {
            get
            {
                IntPtr a = VIS_VSM_WIVSMMasterVolume_next(_cppObjPtr);
                return (a != IntPtr.Zero) ? new WIVSMMasterVolume(a) : null;
            }
        }

        public WIVSMMasterVolume Prev
        {
            get
            {
                IntPtr a = VIS_VSM_WIVSMMasterVolume_prev(_cppObjPtr);
                return (a != IntPtr.Zero) ? new WIVSMMasterVolume(a) : null;
            }
        }
    }
}
