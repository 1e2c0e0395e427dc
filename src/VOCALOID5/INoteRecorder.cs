/*
 * Lets a recorder accept RecNoteInfo notes and report its current tick.
 */
namespace Ralleria.VOCALOID.VOCALOID5
{
    public interface INoteRecorder
    {
        void AddNote(RecNoteInfo note);
        int CurrentTick();
    }
}
