namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// One row of the install status dialog.
    /// </summary>
    public class CheckInstallStatus
    {
        public string NameText { get; set; }

        public string VersionText { get; set; }

        public string StatusText { get; set; }
    }
}
