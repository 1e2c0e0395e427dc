/*
 * Time signature drag state: Idle at zero and Drag at one.
 */
namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    public enum DragTimeSigsState : ushort
    {
        Idle,
        Drag,
    }
}
