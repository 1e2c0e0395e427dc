/*
 * COM-visible struct that holds a native pointer and two native function pointers as raw IntPtr
 * fields.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VOCALOID5.VST
{
    [ComVisible(true)]
    public struct VocVstiContext
    {
        public IntPtr Ptr; // Native ptr
        public IntPtr RequestSampleRate; // function
        public IntPtr SetDirty; // function
    }
}
