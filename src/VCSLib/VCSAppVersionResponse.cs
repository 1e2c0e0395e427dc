using System;
using System.Web.Script.Serialization;

namespace Ralleria.VOCALOID.VCSLib
{
    /// <summary>
    /// バージョン情報取得応答
    /// </summary>
    /// <remarks>
    /// <para>
    /// バージョン情報取得応答。
    /// 応答に正しいバージョン情報を得られたかは、プロパティstatusResponseの
    /// アクセッサResultCodeを使用して判断する。アクセッサResultCodeによって、
    /// ResultCode.Succeededが返される場合は正しいバージョン情報が取得できている。
    /// </para>
    /// </remarks>
    public class VCSAppVersionResponse : VCSResult
    {
        /// <summary>
        /// サーバーステータス応答
        /// </summary>
        public VCSServerStatusResponse statusResponse;

        /// <summary>
        /// アプリケーションバージョン情報
        /// </summary>
        public VCSAppVersion version;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="jsonstring">バージョン情報応答を示すJSON文字列</param>
        public VCSAppVersionResponse(string jsonstring)
            : base()
        {
            // The reply text is parsed once, and the same object feeds both the status part and
            // the version part.
            JavaScriptSerializer deserializer = new JavaScriptSerializer();
            dynamic dso = deserializer.DeserializeObject(jsonstring);

            // statusResponseの処理
            this.statusResponse = new VCSServerStatusResponse(dso);

            // versionの処理
            if(dso.ContainsKey("version"))
                this.version = new VCSAppVersion(dso["version"]);
        }


        /// <summary>
        /// コンストラクタ（例外指定）
        /// </summary>
        /// <param name="ex">発生した例外</param>
        public VCSAppVersionResponse(Exception ex) : base(ex) { }

        /// <summary>
        /// 文字列化
        /// </summary>
        public override string ToString()
        {
            string ret = "";
            // statusResponse is never set when this object came from the exception constructor,
            // so the exception is described there.
            if(statusResponse!=null)
                ret += statusResponse.ToString() + "\n";
            else
                ret += ex?.ToString() + "\n";
            if(version!=null)
            {
                ret += version.ToString() + "\n";
            }
            return ret;
        }
    }
}
