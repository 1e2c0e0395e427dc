/*
 * Declares the licence result codes and a wrapper over one native licence pointer. Every property
 * calls the dse library on each read, so nothing is cached and each read reflects the native
 * object at that moment. Strings are copied out as UTF-16 through Marshal.PtrToStringUni. The
 * class has no Dispose or finalizer, so the pointer's lifetime stays with its owner.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.DSE
{
    public enum LicenseResult
    {
        /// <summary>
        /// ValidExpiryKey and Trial take the implicit values 1 and 2 after NoError = 0. The native
        /// result is returned directly as this enum, so these values must match the native codes.
        /// </summary>
        Undefined = -1,
        NoError = 0,
        ValidExpiryKey,
        Trial,
    }

    /// <summary>
    /// The licence state of one component, owned by the DSE manager.
    /// </summary>
    public sealed class License
    {
        public enum Type
        {
            /// <summary>
            /// Application is 0 and Voice is 1. The native component type is marshalled straight
            /// into this enum.
            /// </summary>
            Application,
            Voice,
        }

        [DllImport("dse", CallingConvention = CallingConvention.Cdecl)]
        private static extern Type VIS_DSE_GetLicenseCompType(IntPtr pLicense);

        [DllImport("dse", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_DSE_GetLicenseCompID(IntPtr pLicense);

        [DllImport("dse", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_DSE_GetLicenseCompName(IntPtr pLicense);

        [DllImport("dse", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_DSE_GetLicenseCompVersion(IntPtr pLicense, out int major, out int minor, out int revision);

        [DllImport("dse", CallingConvention = CallingConvention.Cdecl)]
        private static extern LicenseResult VIS_DSE_GetLicenseResult(IntPtr pLicense);

        private IntPtr _cppObjPtr = IntPtr.Zero;

        internal License(IntPtr pLicense)
        {
            _cppObjPtr = pLicense;
        }

        public static explicit operator IntPtr(License obj)
        {
            return obj._cppObjPtr;
        }

        public Type CompType => VIS_DSE_GetLicenseCompType(_cppObjPtr);

        public string CompID => Marshal.PtrToStringUni(VIS_DSE_GetLicenseCompID(_cppObjPtr));

        public string CompName => Marshal.PtrToStringUni(VIS_DSE_GetLicenseCompName(_cppObjPtr));

        public LicenseResult Result => VIS_DSE_GetLicenseResult(_cppObjPtr);

        public Version CompVersion
        {
            get
            {
                // The native call fills three out ints, so 5, 0 and 2 give Version 5.0.2. The
                // Version constructor throws ArgumentOutOfRangeException if any part is negative.
                VIS_DSE_GetLicenseCompVersion(_cppObjPtr, out int major, out int minor, out int revision);
                return new Version(major, minor, revision);
            }
        }
    }
}
