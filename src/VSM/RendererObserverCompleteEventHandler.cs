/*
 * Callback that receives RendererObserverCompleteEventArgs when a render completes.
 */
namespace Ralleria.VOCALOID.VSM
{
    public delegate void RendererObserverCompleteEventHandler(
        RendererObserverCompleteEventArgs args);
}
