/*
 * Native callback shape: cdecl, taking one raw pointer and returning nothing.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VOCALOID5.VST
{
    [ComVisible(false)]
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void FuncRequestSampleRate(IntPtr ptr);
}
