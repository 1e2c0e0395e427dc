/*
 * Managed copy of the Win32 MIDI input capabilities structure. It is laid out sequentially with
 * Unicode strings, so platform invoke can fill it directly.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VOCALOID5.MIDIInput
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    [ComVisible(false)]
    public struct MIDIINCAPS
    {
        [MarshalAs(UnmanagedType.U2)]
        public UInt16 wMid; // UINT16
        [MarshalAs(UnmanagedType.U2)]
        public UInt16 wPid; // UINT16
        [MarshalAs(UnmanagedType.U4)]
        public UInt32 vDriverVersion; // MMVERSION
        /// <summary>
        /// The device name is a fixed inline buffer of 32 UTF-16 characters, not a pointer.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string szPname; // CHAR (=Char)
        [MarshalAs(UnmanagedType.U4)]
        public UInt32 dwSupport;
    }
}
