/*
 * Callback that reports the breath bypass state as a boolean.
 */
namespace Ralleria.VOCALOID.VOCALOID5.StyleDiv
{
    public delegate void BreathBypassDidChangedEventHandler(bool isBypass);
}
