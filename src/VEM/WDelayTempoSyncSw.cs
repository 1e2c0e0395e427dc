namespace Ralleria.VOCALOID.VEM
{
    /// <summary>
    /// Plain values of the delay's TempoSyncSw parameter.
    /// </summary>
    public enum WDelayTempoSyncSw
    {
        TIME_DELAY = 0,
        TEMPO_SYNC = 1,
    }
}
