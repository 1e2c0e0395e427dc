using Ralleria.VOCALOID.VCSLib;

namespace Ralleria.VOCALOID.VOCALOID5.VSGKit
{
    /// <summary>
    /// インストール1件。detail は一覧の情報、content は詳細APIの応答（file_url, file_md5 入り）
    /// </summary>
    public class VSGInstallItem
    {
        public VCSContentDetail detail;
        public VCSContentDetail content;
        public VSGInstallStatus status;

        public VSGInstallItem(VCSContentDetail detail)
        {
            this.detail = detail;
        }
    }
}
