using Ralleria.VOCALOID.VCSLib;

namespace Ralleria.VOCALOID.VOCALOID5.VSGKit
{
    /// <summary>
    /// コンテンツ一覧ウィンドウの1行
    /// </summary>
    public class VSGContentItem
    {
        public VCSLang lang;
        public VCSContentDetail detail;
        public VSGInstallStatus status;
        public bool IsChecked;
    }
}
