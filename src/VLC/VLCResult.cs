/*
 * Result codes with NoError as zero; NumVLCResult comes last, so its value, 10, equals the number
 * of codes before it.
 */
namespace Ralleria.VOCALOID.VLC
{
    public enum VLCResult : int
    {
        NoError,
        OutOfMemory,
        InvalidArgument,
        FailedToCreateEditCommand,
        ObjectNotFound,
        ParentNotFound,
        FailedToLoadVLC,
        FailedToCreateLuaState,
        InvalidScript,
        ErrorOccurredInExecuting,
        NumVLCResult,
    }
}
