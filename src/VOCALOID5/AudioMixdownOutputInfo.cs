namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// Output options chosen in the mixdown dialogs.
    /// </summary>
    public class AudioMixdownOutputInfo
    {
        public bool IsAudioEffectBypass { get; set; }
    }
}
