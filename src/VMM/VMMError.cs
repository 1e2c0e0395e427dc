namespace Ralleria.VOCALOID.VMM
{
    /// <summary>
    /// None is 0 and so also the default value; a member inserted here would renumber those after
    /// it.
    /// </summary>
    public enum VMMError : int
    {
        None,
        Unknown,
    }
}
