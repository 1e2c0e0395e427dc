using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VOCALOID5.VST
{
    [ComVisible(true)]
    public struct VocVstiEventInfo
    {
        /// <summary>
        /// One MIDI event from the host: its offset in samples inside the current block, then the
        /// status byte and the two data bytes.
        /// </summary>
        public int  DeltaFrames;
        public byte Status;
        public byte Data1;
        public byte Data2;
    }
}
