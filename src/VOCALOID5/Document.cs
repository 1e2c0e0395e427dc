
namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// The file behind the open sequence. IsVSTTemporary marks a file written from the host's
    /// saved state, whose name is not shown and which is never saved over.
    /// </summary>
    public class Document
    {
        public string Path { get; set; }

        public bool IsVSTTemporary { get; set; }

        public string FileNameWithoutExtension
        {
            get { return string.IsNullOrEmpty(Path) ? null : System.IO.Path.GetFileNameWithoutExtension(Path); }
        }

        public void Clear()
        {
            Path = null;
            IsVSTTemporary = false;
        }
    }
}
