/*
 * Lists result codes for operations on projects, tracks, parts, notes, controllers, rendering,
 * effects, VSQ parsing and JSON loading. NoError is the only zero value, so a zero test tells
 * success from failure. Only NoError has an explicit value, and each later member counts on by
 * one, so inserting or reordering a member shifts the number of every member after it.
 */
namespace Ralleria.VOCALOID.VSM
{
    public enum VSMResult
    {
        NoError = 0,
        OutOfMemory,
        InvalidArgument,
        FailedToCreateEditCommand,
        ObjectNotFound,
        ParentNotFound,
        InvalidPath,
        FailedToCopyFile,
        FileAlreadyExists,
        ObjectIsProtected, // 削除やプロパティの変更を実行しようとした対象がプロテクトされている
        FailedToLoadVSM,
        CannotFindUid,
        FailedToGetHomeDir,
        FailedToCreateTempDir,
        FailedToCreateTempProject,
        FailedToMoveTempProject,
        FailedToCreateOutputDir,
        FailedToCreateSequenceUUID,
        FailedToCreateSequenceTempDir,
        InvalidSamplingRate,
        FailedToRemoveSameTimeEvent,
        MaxNumTrack,
        InvalidTrackType,

        /// <summary>
        /// Blank lines do not restart the count: this member is 23, right after InvalidTrackType at
        /// 22.
        /// </summary>
        MidiPartStartAbsolutePosTooSmall,
        MidiPartStartAbsolutePosTooLarge,
        MidiPartEndAbsolutePosTooLarge,
        MidiPartDurationTooShort,
        MidiPartDurationTooLong,
        InvalidDivideMidiPartPos,
        JoinMidiPartOfDifferentParent,

        EditCommandsStaging,

        ControllerRelativePosTooSmall,
        ControllerRelativePosTooLarge,
        ControllerAbsolutePosTooSmall,
        ControllerAbsolutePosTooLarge,
        CannotFindTargetTrack,
        CannotFindTopController,
        InvalidControllerType,

        /// <summary>
        /// The note and vibrato codes run from 38 up to NoteEventsNotFound at 55.
        /// </summary>
        NoteStartRelativePosTooSmall,
        NoteStartRelativePosTooLarge,
        NoteStartAbsolutePosTooSmall,
        NoteStartAbsolutePosTooLarge,
        NoteEndRelativePosTooLarge,
        NoteEndAbsolutePosTooLarge,
        NoteDurationTooShort,
        NoteDurationTooLong,
        InvalidNoteNumber,
        InvalidNoteVelocity,
        InvalidLyric,
        InvalidPhoneme,
        VibratoDurationTooShort,
        VibratoDurationTooLong,
        VibratoEventRelativePosTooSmall,
        VibratoEventRelativePosTooLarge,
        InvalidVibratoEventType,
        /// <summary>
        /// This is 55 here but 6 in VSMRenderCancelReason, so map between the two enums by name,
        /// not by number.
        /// </summary>
        NoteEventsNotFound,

        MidiPartIsDisable,

        SequenceNotFound,
        SequenceTempDirPathNotFound,

        DatabaseManagerNotFound,
        VoiceBankNotFound,
        FailedToCreateVVoiceTable,

        FailedToGetDseModule,
        FailedToCreateDSE,
        FailedToStartDSE,
        FailedToOpenRenderedFile,
        FailedToCreateDseMidiEventsBuffer,
        FailedToCreateDseWaveBuffer,
        FailedToDseDoStepSynthesis,
        FailedToDseDoExportScore,
        FailedToCreateNRPN_Singer,
        PartialRendererNotCreated,
        DsePartialSynthNotStarted,
        FailedToResetDsePartialSynth,

        DuplicatedEffectID,
        DuplicatedEffectValueName,
        MidiEffectIsDisabled,

        FailedToInitVsqParserModule,
        FailedToCreateVsqParser,
        InvalidVsqxSchemaDirPath,
        FailedToParseVsqx,

        VsqObjTreeNotFound,
        InvalidVsqFormat,
        VsqRootNodeNotFound,
        VsqSequenceNotFound,
        VsqMasterTrackNotFound,
        VsqTempoNotFound,
        VsqTimeSigNotFound,
        VsqMixerNotFound,

        /// <summary>
        /// The JSON group runs from 89 to InvalidJsonDocRootType, the highest value at 92.
        /// </summary>
        FailedToCreateJsonDoc,
        FailedToOpenJsonFile,
        FailedToParseJson,
        InvalidJsonDocRootType,
    }
}
