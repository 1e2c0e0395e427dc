namespace Ralleria.VOCALOID.VCSLib
{
    /// <summary>
    /// アプリケーションバージョン情報パラメーター
    /// </summary>
    /// <remarks>
    /// <para>
    /// アプリケーションバージョン情報のパラメーター
    /// </para>
    /// </remarks>
    public class VCSAppVersionParam
    {
        /// <summary>
        /// アプリケーション名
        /// </summary>
        /// <remarks>
        /// <para>
        /// メタデータの「appname」に対応するエレメント
        /// </para>
        /// </remarks>
        public string appname;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public VCSAppVersionParam()
        {
            // Starts as an empty name rather than null, so ToString always yields text.
            this.appname = "";
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="appname">アプリケーション名</param>
        public VCSAppVersionParam(string appname)
        {
            // The name is stored as given, null included.
            this.appname = appname;
        }

        /// <summary>
        /// 文字列化
        /// </summary>
        public override string ToString()
        {
            return "appname:" + appname + "\n";
        }
    }
}
