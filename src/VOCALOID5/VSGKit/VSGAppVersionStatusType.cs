namespace Ralleria.VOCALOID.VOCALOID5.VSGKit
{
    /// <summary>
    /// uptodate is 0, so a default-initialized status reads as up to date.
    /// </summary>
    internal enum VSGAppVersionStatusType
    {
        uptodate, // App is the latest app
        old, // App has a newer version
        skip, // Reject to update currently
        error, // Network unstable.
        cancelByUser, // Version Check canceled by User from last time
    }
}
