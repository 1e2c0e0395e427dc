/*
 * Enumerates reasons a render stops, numbered from NoError 0 upward by one each, so UserCanceled
 * is 1 and FailedToWriteWaveHeader is 17.
 */
namespace Ralleria.VOCALOID.VSM
{
    public enum VSMRenderCancelReason
    {
        NoError = 0,
        UserCanceled,
        /// <summary>
        /// OutOfMemory is 2 here but 1 in VSMResult, so casting between the two enums changes the
        /// meaning.
        /// </summary>
        OutOfMemory,
        ObjectNotFound,
        ParentNotFound,
        SequenceNotFound,
        NoteEventsNotFound,
        FailedToCreateVocaloidMidi,
        FailedToGetTempDirPath,
        DatabaseManagerNotFound,
        FailedToCreateVVoiceTable,
        DseNotFound,
        FailedToCreateDSE,
        FailedToSetVVoiceTableToDse,
        FailedToCreateDseWaveBuffer,
        FailedToStartDSE,
        FailedToOpenRenderingFile,
        FailedToWriteWaveHeader,
    }
}
