/*
 * Parses a content-detail response body into a server status and an optional content object, or
 * holds the exception of a failed request through the base class.
 */
namespace Ralleria.VOCALOID.VCSLib
{
    using System;
    using System.Web;
    using System.Web.Script.Serialization;

    /// <summary>
    /// コンテンツ情報API response
    /// </summary>
    public class VCSContentDetailResponse : VCSResult
    {
        /// <summary>
        /// ステータス
        /// </summary>
        public VCSServerStatusResponse statusResponse;

        /// <summary>
        /// コンテンツ本体
        /// </summary>
        public VCSContentDetail content;

        /// <summary>
        /// データセクションのパースコンストラクタ
        /// </summary>
        /// <param name="jsonstring"></param>
        public VCSContentDetailResponse(string jsonstring)
        {
            var jc = new System.Web.Script.Serialization.JavaScriptSerializer();
            // DeserializeObject turns a JSON object into a string-keyed dictionary. Holding it as
            // dynamic means ContainsKey and the indexer are resolved at run time.
            dynamic dataobj = jc.DeserializeObject(jsonstring);

            this.statusResponse = new VCSServerStatusResponse(dataobj);
            // A body without a "content" key still yields a status, with content left null, so
            // callers must test content before use.
            if (dataobj.ContainsKey("content"))
            {
                this.content = new VCSContentDetail(dataobj["content"]);
            }
            else
            {
                this.content = null;
            }
        }

        /// <summary>
        /// 例外に対するコンストラクタ
        /// </summary>
        /// <param name="ex"></param>
        public VCSContentDetailResponse(Exception ex) : base(ex)
        {
        }

        public override string ToString()
        {
            string text = "";
            // Prints the parsed status when present, otherwise the base class's exception, then
            // the content if any.
            text += (this.statusResponse != null ? this.statusResponse.ToString() : this.ex?.ToString()) + "\n";
            if (content != null)
            {
                text += this.content.ToString() + "\n";
            }
            return text;
        }
    }
}
