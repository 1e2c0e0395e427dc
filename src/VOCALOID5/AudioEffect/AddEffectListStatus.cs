/*
 * States of an effect list entry, with NULL set explicitly to zero.
 */
namespace Ralleria.VOCALOID.VOCALOID5.AudioEffect
{
    public enum AddEffectListStatus
    {
        NULL = 0,
        SELECTED,
        ADDED,
    }
}
