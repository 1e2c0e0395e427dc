using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace Ralleria.VOCALOID.VCSLib
{
    /// <summary>
    /// VCS音声一覧取得Response
    /// </summary>
    public class VCSContentResponse : VCSResult
    {
        /// <summary>
        /// VCSサーバーステータスコードレスポンス
        /// </summary>
        public VCSServerStatusResponse statusResponse;

        /// <summary>
        /// 音声コンテンツ情報
        /// </summary>
        public Nullable<int> total_entries;
        public List<VCSContentDetail> contents;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="jsonstring">json形式文字列</param>
        public VCSContentResponse(String jsonstring)
        {
            var serializer = new JavaScriptSerializer();
            // With JavaScriptSerializer the top-level JSON object comes back as a dictionary,
            // which is why ContainsKey and indexing work on it.
            dynamic obj = serializer.DeserializeObject(jsonstring);

            statusResponse = new VCSServerStatusResponse(obj);

            // The cast throws if total_entries is present but not an integer; an absent key leaves
            // the count null rather than zero.
            if (obj.ContainsKey("total_entries"))
                this.total_entries = (int)obj["total_entries"];
            else
                this.total_entries = null;

            // The list is always created, so an absent "contents" key yields an empty list, not
            // null.
            contents = new List<VCSContentDetail>(0);
            if(obj.ContainsKey("contents"))
            {
                foreach(dynamic o in obj["contents"])
                {
                    contents.Add(new VCSContentDetail(o));
                }
            }
        }

        /// <summary>
        /// コンストラクタ：例外捕捉時
        /// </summary>
        /// <param name="ex">例外</param>
        public VCSContentResponse(Exception ex) : base(ex)
        {
        }

        /// <summary>
        /// デバッグ用文字列化関数
        /// </summary>
        /// <returns>文字列化内容</returns>
        public override string ToString()
        {
            string ret = "";
            // Only the JSON constructor sets statusResponse and contents; on an object built from
            // an exception both are null and the exception is described instead.
            ret = ret + (statusResponse != null ? statusResponse.ToString() : ex?.ToString()) + "\n";
            if (total_entries != null) ret = ret + "total_entries:" + total_entries.Value + "\n";
            foreach (VCSContentDetail d in contents ?? new List<VCSContentDetail>())
            {
                ret = ret + d.ToString() + "\n";
            }
            return ret;
        }

    }
}
