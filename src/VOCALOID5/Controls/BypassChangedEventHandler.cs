/*
 * Callback that reports the new bypass state as a single boolean.
 */
namespace Ralleria.VOCALOID.VOCALOID5.Controls
{
    public delegate void BypassChangedEventHandler(bool isBypass);
}
