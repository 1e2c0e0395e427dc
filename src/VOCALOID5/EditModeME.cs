/*
 * Has the same four tools as EditMode with matching values, plus Emotion at 4.
 */
namespace Ralleria.VOCALOID.VOCALOID5
{
    public enum EditModeME : ushort
    {
        Idle,
        Arrow,
        Pencil,
        Scissors,
        Emotion
    }
}
