namespace Ralleria.VOCALOID.VOCALOID5.MediaDiv
{
    /// <summary>
    /// Value of the "Bypass" parameter stored with an effect in the media library.
    /// </summary>
    public class BypassInfo
    {
        public enum Status
        {
            OFF = 0,
            ON = 1,
        }
    }
}
