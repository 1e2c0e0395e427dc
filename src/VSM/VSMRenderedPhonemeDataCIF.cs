/*
 * Mirrors a native record with sequential layout: four ints followed by two inline 8-byte arrays,
 * so each marshaled instance takes 32 bytes.
 */
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct VSMRenderedPhonemeDataCIF
    {
        public int FwIndex;
        public int BwIndex;
        public int LeftDur;
        public int RightDur;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] FromPhU;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] ToPhU;
    }
}
