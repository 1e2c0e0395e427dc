/*
 * Same cdecl shape as FuncRequestSampleRate: one raw pointer in, nothing out.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VOCALOID5.VST
{
    [ComVisible(false)]
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void FuncSetDirty(IntPtr ptr);
}
