using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Ralleria.VOCALOID.VOCALOID5.MIDIInput;

namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// The MIDI input devices of the system, by the names the Windows MIDI-in API gives them.
    /// </summary>
    public static class MIDIInputDevice
    {
        [DllImport("winmm.dll")]
        private static extern uint midiInGetNumDevs();

        [DllImport("winmm.dll", CharSet = CharSet.Unicode)]
        private static extern MMResult midiInGetDevCaps(UIntPtr uDeviceID, ref MIDIINCAPS caps, uint cbMidiInCaps);

        public static List<string> DeviceNames
        {
            get
            {
                var names = new List<string>();
                uint count = midiInGetNumDevs();
                for (uint id = 0; id < count; id++)
                {
                    string name = DeviceName(id);
                    if (name != null) names.Add(name);
                }
                return names;
            }
        }

        /// <summary>
        /// The device ID of the named device, or -1 when no device has that name.
        /// </summary>
        public static int IndexOf(string deviceName)
        {
            uint count = midiInGetNumDevs();
            for (uint id = 0; id < count; id++)
            {
                if (DeviceName(id) == deviceName) return (int)id;
            }
            return -1;
        }

        private static string DeviceName(uint id)
        {
            var caps = new MIDIINCAPS();
            return midiInGetDevCaps((UIntPtr)id, ref caps, (uint)Marshal.SizeOf(typeof(MIDIINCAPS))) == MMResult.NoError ? caps.szPname : null;
        }
    }
}
