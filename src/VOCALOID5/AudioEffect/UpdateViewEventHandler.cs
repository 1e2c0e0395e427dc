/*
 * Update kinds for the audio effect view, plus a handler type whose observer and addition
 * arguments default to null, so handlers must accept both being absent.
 */
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.AudioEffect
{
    public enum UpdateViewTypeFlag : ulong
    {
        Null = 0,
        UITargetEffectManager = 1,
        Model = 2,
        Sequence = 3,
    }

    public delegate void UpdateViewEventHandler(
        object sender,
        UpdateViewTypeFlag typeFlags,
        UpdateObserverNotifyEventArgs observer = null,
        object addition = null);

}
