/*
 * Parses the news list JSON with JavaScriptSerializer into the server status, an optional total
 * count and the news entries. The exception constructor leaves all three unset. ToString prints
 * either the status or the exception, followed by one line per entry.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace Ralleria.VOCALOID.VCSLib
{
    /// <summary>
    /// ニュース一覧API response
    /// </summary>
    public class VCSNewsResponse : VCSResult
    {
        public VCSServerStatusResponse statusResponse;

        /// <summary>
        /// 全記事数。応答に無ければnull
        /// </summary>
        public int? total_entries;

        public List<VCSNewsDetail> news;

        public VCSNewsResponse(string jsonstring)
        {
            var serializer = new JavaScriptSerializer();
            dynamic obj = serializer.DeserializeObject(jsonstring);

            statusResponse = new VCSServerStatusResponse(obj);

            if (obj.ContainsKey("total_entries"))
                total_entries = (int)obj["total_entries"];

            // The news list is created before the key check, so a response without the key still
            // gives an empty list. Only the exception path leaves it null, which ToString covers
            // with the ?? fallback.
            news = new List<VCSNewsDetail>(0);
            if (obj.ContainsKey("news"))
            {
                foreach (dynamic o in obj["news"])
                {
                    news.Add(new VCSNewsDetail(o));
                }
            }
        }

        public VCSNewsResponse(Exception ex) : base(ex)
        {
        }

        public override string ToString()
        {
            string ret = (statusResponse != null ? statusResponse.ToString() : ex?.ToString()) + "\n";
            if (total_entries != null) ret += "total_entries:" + total_entries.Value + "\n";
            foreach (var d in news ?? new List<VCSNewsDetail>())
            {
                ret += d.ToString() + "\n";
            }
            return ret;
        }
    }
}
