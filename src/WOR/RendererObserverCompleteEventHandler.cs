/*
 * A void callback that gets its completion data through one RendererObserverCompleteEventArgs
 * argument.
 */
namespace Ralleria.VOCALOID.WOR
{
    public delegate void RendererObserverCompleteEventHandler(RendererObserverCompleteEventArgs args);
}
