namespace Ralleria.VOCALOID.VCSLib
{
    /// <summary>
    /// サーバーに要求する言語
    /// </summary>
    public enum VCSLang
    {
        jp,
        en,
    }
}
