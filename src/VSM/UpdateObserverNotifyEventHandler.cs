/*
 * Callback that receives UpdateObserverNotifyEventArgs from the update observer.
 */
namespace Ralleria.VOCALOID.VSM
{
    public delegate void UpdateObserverNotifyEventHandler(
        UpdateObserverNotifyEventArgs args);
}
