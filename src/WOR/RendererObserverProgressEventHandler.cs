/*
 * A void callback that gets its progress data through one RendererObserverProgressEventArgs
 * argument.
 */
namespace Ralleria.VOCALOID.WOR
{
    public delegate void RendererObserverProgressEventHandler(RendererObserverProgressEventArgs args);
}
