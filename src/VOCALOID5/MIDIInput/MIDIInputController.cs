/*
 * Wraps the winmm MIDI-in API for one device. Open looks up the device ID by DeviceName and opens
 * it with a function callback, Start begins input, and Terminate stops, resets and closes the
 * handle. The callback turns open, close and data messages into events. It filters data down to
 * note on and note off and asks MidiInNoteTick for the tick to stamp on each.
 */
using System;
using System.Runtime.InteropServices;
using Ralleria.VOCALOID.VOCALOID5.MIDIInput;

namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// Opens one MIDI input device by name and reports its note on/off messages, stamped with the
    /// tick that MidiInNoteTick gives.
    /// </summary>
    public class MIDIInputController : IDisposable
    {
        /// <summary>
        /// noteOnOff is 1 for a sounding note and 0 for a release; channel is 0 to 15 and
        /// noteNumber is 0 to 127.
        /// </summary>
        public class MidiInNoteInfo
        {
            public int channel;
            public int noteNumber;
            public int noteOnOff;
            public int tick;
        }

        public delegate void MidiInDeviceOpenedEventHandler(MIDIInputController controller);
        public delegate void MidiInDeviceClosedEventHandler(MIDIInputController controller);
        public delegate int MidiInNoteTickEventHandler();
        public delegate void MidiInNoteOnOffHandler(MIDIInputController controller, MidiInNoteInfo info);

        public event MidiInDeviceOpenedEventHandler MidiInDeviceOpened;
        public event MidiInDeviceClosedEventHandler MidiInDeviceClosed;
        public event MidiInNoteTickEventHandler MidiInNoteTick;
        public event MidiInNoteOnOffHandler MidiInNoteOnOff;

        private delegate void MidiInProc(IntPtr hMidiIn, uint wMsg, IntPtr dwInstance, IntPtr dwParam1, IntPtr dwParam2);

        [DllImport("winmm.dll")]
        private static extern MMResult midiInOpen(out IntPtr hMidiIn, uint uDeviceID, MidiInProc dwCallback, IntPtr dwInstance, uint dwFlags);
        [DllImport("winmm.dll")]
        private static extern MMResult midiInStart(IntPtr hMidiIn);
        [DllImport("winmm.dll")]
        private static extern MMResult midiInStop(IntPtr hMidiIn);
        [DllImport("winmm.dll")]
        private static extern MMResult midiInReset(IntPtr hMidiIn);
        [DllImport("winmm.dll")]
        private static extern MMResult midiInClose(IntPtr hMidiIn);

        private const uint CALLBACK_FUNCTION = 0x30000;
        private const uint MIM_OPEN = 0x3C1;
        private const uint MIM_CLOSE = 0x3C2;
        private const uint MIM_DATA = 0x3C3;

        /// <summary>
        /// Held in a field so the delegate handed to winmm stays reachable for the controller's
        /// lifetime; a collected delegate would leave the driver calling an invalid pointer.
        /// </summary>
        private readonly MidiInProc _callback;
        /// <summary>
        /// Zero means not open; Start and Terminate both test it.
        /// </summary>
        private IntPtr _handle = IntPtr.Zero;

        public string DeviceName { get; }

        public MIDIInputController(string deviceName)
        {
            DeviceName = deviceName;
            _callback = Callback;
        }

        public MMResult Open()
        {
            int id = MIDIInputDevice.IndexOf(DeviceName);
            // A name that no device has returns BadDeviced without calling winmm.
            if (id < 0) return MMResult.BadDeviced;
            return midiInOpen(out _handle, (uint)id, _callback, IntPtr.Zero, CALLBACK_FUNCTION);
        }

        public void Start()
        {
            if (_handle != IntPtr.Zero) midiInStart(_handle).Throw();
        }

        public void Terminate()
        {
            if (_handle == IntPtr.Zero) return;
            // Reset before close returns any pending input buffers. Results are ignored and the
            // handle is cleared, so a second Terminate or a later Dispose does nothing.
            midiInStop(_handle);
            midiInReset(_handle);
            midiInClose(_handle);
            _handle = IntPtr.Zero;
        }

        public void Dispose()
        {
            Terminate();
        }

        /// <summary>
        /// winmm calls this from its own thread, so event handlers may run outside the UI thread.
        /// </summary>
        private void Callback(IntPtr hMidiIn, uint wMsg, IntPtr dwInstance, IntPtr dwParam1, IntPtr dwParam2)
        {
            switch (wMsg)
            {
                case MIM_OPEN: MidiInDeviceOpened?.Invoke(this); break;
                case MIM_CLOSE: MidiInDeviceClosed?.Invoke(this); break;
                case MIM_DATA:
                    // A short message is packed low byte first: status, note, velocity. Example:
                    // 0x00643C90 gives status 0x90, channel 0, note 60 and velocity 100, which is
                    // a note on.
                    int message = dwParam1.ToInt32();
                    int status = message & 0xF0;
                    int velocity = (message >> 16) & 0x7F;
                    // Only note on (0x90) and note off (0x80) pass; all other channel messages and
                    // system messages are dropped.
                    if (status != 0x90 && status != 0x80) break;
                    // A note on with velocity 0 counts as a note off. Without a tick handler the
                    // tick is 0; with several handlers, the last one's return value is used.
                    MidiInNoteOnOff?.Invoke(this, new MidiInNoteInfo
                    {
                        channel = message & 0x0F,
                        noteNumber = (message >> 8) & 0x7F,
                        noteOnOff = (status == 0x90 && velocity > 0) ? 1 : 0,
                        tick = MidiInNoteTick?.Invoke() ?? 0,
                    });
                    break;
            }
        }
    }
}
