/*
 * Single callback telling the listener which progress window the user cancelled.
 */
namespace Ralleria.VOCALOID.VOCALOID5.VSGKit
{
    public interface VSGProgressWindowDelegate
    {
        void canceledByUser(VSGProgressWindow w);
    }
}
