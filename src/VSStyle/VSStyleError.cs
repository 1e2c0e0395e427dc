/*
 * Error codes for style handling, counted from None 0 by one each. The members prefixed SDF form
 * one run from SDFFailedToParseJson at 17 to SDFInvalidAudioEffectObj at 29, and DuplicatedName
 * follows at 30.
 */
namespace Ralleria.VOCALOID.VSStyle
{
    public enum VSStyleError
    {
        None = 0,
        InvalidArguments,
        InvalidHandle,
        OutOfMemory,
        ParentNotFound,
        TargetNotFound,
        UnmanagedObject,
        PathNotFound,
        FailedToOpenFile,
        FailedToRemoveFile,
        FailedToOverwriteFile,
        FailedToLoadModule,
        SymbolNotFound,
        ModuleNotLoaded,
        InvalidAppID,
        InvalidSysStyleDir,
        InvalidUserStyleDir,
        SDFFailedToParseJson,
        SDFInvalidStyle,
        SDFValueNotFound,
        SDFInvalidValue,
        SDFValueIsEmpty,
        SDFDuplicatedID,
        SDFEffectsNotFound,
        SDFInvalidStyleID,
        SDFInvalidStyleName,
        SDFInvalidJsonDoc,
        SDFInvalidFilterObj,
        SDFInvalidAudioEffectsObj,
        SDFInvalidAudioEffectObj,
        DuplicatedName,
    }
}
