/*
 * Callback that receives RendererObserverProgressEventArgs as a render proceeds.
 */
namespace Ralleria.VOCALOID.VSM
{
    public delegate void RendererObserverProgressEventHandler(
        RendererObserverProgressEventArgs args);
}
