/*
 * Pairs an update kind, with Null at zero, with an untyped addition object for audio effect update
 * callbacks.
 */
namespace Ralleria.VOCALOID.VOCALOID5.AudioEffect
{
    public enum UpdateAudioEffectKind
    {
        Null,
        Sequence,
        UpdateObserver,
        UITargetEffectManager
    }

    public delegate void UpdateAudioEffectDelegate(UpdateAudioEffectKind kind, object addition);
}
