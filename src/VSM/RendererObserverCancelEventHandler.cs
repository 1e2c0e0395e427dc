/*
 * Callback that receives RendererObserverCancelEventArgs when a render is cancelled.
 */
namespace Ralleria.VOCALOID.VSM
{
    public delegate void RendererObserverCancelEventHandler(
        RendererObserverCancelEventArgs args);
}
