/*
 * Drag states numbered explicitly, from Idle at zero up to DragInsert at 3.
 */
namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    public enum DragStatusEnum
    {
        Idle = 0,
        RangeSelection = 1,
        MoveObject = 2,
        DragInsert = 3
    }
}
