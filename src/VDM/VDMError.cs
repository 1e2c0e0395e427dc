namespace Ralleria.VOCALOID.VDM
{
    /// <summary>
    /// Members take 0, 1, 2 in declaration order, so None is also the default value.
    /// </summary>
    public enum VDMError : int
    {
        None,
        Unknown,
        VoiceBankNotFound,
    }
}
