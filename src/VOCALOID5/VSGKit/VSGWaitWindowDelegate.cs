/*
 * Callbacks for a wait window that has finished rendering its content or been cancelled by the
 * user.
 */
namespace Ralleria.VOCALOID.VOCALOID5.VSGKit
{
    public interface VSGWaitWindowDelegate
    {
        void waitWindowContentRendered(VSGWaitWindow w);
        void waitWindowDidCancelByUser(VSGWaitWindow w);
    }
}
