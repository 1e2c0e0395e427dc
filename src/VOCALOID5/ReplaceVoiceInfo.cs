namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// A voice bank of the file that is not installed and the bank that replaced it.
    /// </summary>
    public class ReplaceVoiceInfo
    {
        public ReplaceVoiceInfo(string originalCompID, string originalName, string newCompID, string newName)
        {
            OriginalCompID = originalCompID;
            OriginalName = originalName;
            NewCompID = newCompID;
            NewName = newName;
        }

        public string OriginalCompID { get; }

        public string OriginalName { get; }

        public string NewCompID { get; }

        public string NewName { get; }
    }
}
