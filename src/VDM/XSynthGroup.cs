using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VDM
{
    /// <summary>
    /// A group of voice banks owned by the database manager; the wrapper does not destroy it.
    /// </summary>
    public sealed class XSynthGroup
    {
        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VDM_XSynthGroup_hasCompID(System.IntPtr xsynthGroup,
          [In, MarshalAs(UnmanagedType.LPWStr)] string compID);

        public static explicit operator System.IntPtr(XSynthGroup obj)
        {
            return obj._cppObjPtr;
        }

        System.IntPtr _cppObjPtr = System.IntPtr.Zero;

        internal XSynthGroup(System.IntPtr pXSynthGroup)
        {
            _cppObjPtr = pXSynthGroup;
        }

        public bool HasCompID(string compID)
        {
            return XSynthGroup.VDM_XSynthGroup_hasCompID(_cppObjPtr, compID);
        }
    }
}
