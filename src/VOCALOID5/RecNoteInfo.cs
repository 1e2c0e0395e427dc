namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// A note taken from a MIDI keyboard while recording: start tick, length in ticks, note number.
    /// </summary>
    public class RecNoteInfo
    {
        public int tick;
        public int length;
        public int noteNumber;

        public RecNoteInfo(int tick, int length, int noteNumber)
        {
            this.tick = tick;
            this.length = length;
            this.noteNumber = noteNumber;
        }
    }
}
