namespace Ralleria.VOCALOID.WOR
{
    /// <summary>
    /// Renderer error codes, counted by one from ErrorNone 0 up to ResampleUnknown 29. The file,
    /// wave format, buffer, stretch, pitch, gain and resample failures each form a contiguous run.
    /// </summary>
    public enum WORError
    {
        ErrorNone = 0,
        HaveNoUseRenderer,
        InvalidArguments,
        OutOfMemory,
        EmptyFilePath,
        DuplicateFilePath,
        FailedToOpenFile,
        FailedToCloseFile,
        FailedToReadFile,
        FailedToWriteFile,
        FailedToSeekFile,
        InvalidWaveFormat,
        InvalidWaveDataEndian,
        InvalidWaveChannel,
        InvalidWaveSampleRate,
        InvalidWaveBit,
        FailedToGetNumFrames,
        FailedToCreateAudioBuffer,
        CannotAccessBuffer,
        InvalidIndex,
        FailedToCreateKSPX,
        /// <summary>
        /// The stretch, pitch and gain limits come in TooSmall and TooLarge pairs, from 21 to 26.
        /// </summary>
        StretchRatioTooSmall,
        StretchRatioTooLarge,
        PitchShiftTooSmall,
        PitchShiftTooLarge,
        GainDBTooSmall,
        GainDBTooLarge,
        ResampleBadState,
        ResamplePtrOverlap,
        ResampleUnknown,
    }
}
