using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VDM
{
    /// <summary>
    /// A licence entry of a voice bank, owned by the voice bank.
    /// </summary>
    public sealed class License
    {
        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        static extern System.IntPtr VDM_License_serialNumber(System.IntPtr license);

        [DllImport("vdm", CallingConvention = CallingConvention.Cdecl)]
        static extern System.IntPtr VDM_License_key(System.IntPtr license);

        /// <summary>
        /// Gives the native pointer back for calls that take this licence; no check is made on obj.
        /// </summary>
        public static explicit operator System.IntPtr(License obj)
        {
            return obj._cppObjPtr;
        }

        System.IntPtr _cppObjPtr = System.IntPtr.Zero;

        /// <summary>
        /// Only stores the pointer and never frees it, so the native licence must outlive this
        /// wrapper.
        /// </summary>
        internal License(System.IntPtr pLicense)
        {
            _cppObjPtr = pLicense;
        }

        public string SerialNumber
        {
            // Reads UTF-16 up to the first null character; a zero pointer from the native call
            // gives null.
            get { return Marshal.PtrToStringUni(License.VDM_License_serialNumber(_cppObjPtr)); }
        }

        public string Key
        {
            get { return Marshal.PtrToStringUni(License.VDM_License_key(_cppObjPtr)); }
        }
    }
}
