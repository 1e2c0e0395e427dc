/*
 * Editing tools Idle, Arrow, Pencil and Scissors, numbered from zero and stored as ushort.
 */
namespace Ralleria.VOCALOID.VOCALOID5
{
    public enum EditMode : ushort
    {
        Idle,
        Arrow,
        Pencil,
        Scissors
    }
}
