namespace Ralleria.VOCALOID.VCSLib
{
    /// <summary>
    /// ニュース一覧APIのパラメータ
    /// </summary>
    public class VCSNewsParam
    {
        /// <summary>
        /// 1ページのアイテム数
        /// </summary>
        public int num = 10;

        /// <summary>
        /// ページ番号（1から）
        /// </summary>
        public int page = 1;

        /// <summary>
        /// "jp" または "en"
        /// </summary>
        public string lang = "jp";

        public string queryString
        {
            get { return "num=" + num + "&page=" + page + "&lang=" + lang; }
        }

        public override string ToString()
        {
            return "num:" + num + "\npage:" + page + "\nlang:" + lang + "\n";
        }
    }
}
