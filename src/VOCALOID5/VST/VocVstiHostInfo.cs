/*
 * Holds the host name as a fixed inline string of 256 characters when marshaled.
 */
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VOCALOID5.VST
{
    [ComVisible(true)]
    public struct VocVstiHostInfo
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string hostname;
    }
}
