/*
 * Builds one content entry from a deserialized JSON dictionary, filling each optional field only
 * when its key is present. ToString prints a summary with one line per field.
 */
using System;
using System.Collections.Generic;

namespace Ralleria.VOCALOID.VCSLib
{
    /// <summary>
    /// コンテンツ1件。一覧では file_url と file_md5 は無く（null）、詳細APIの応答で入る
    /// </summary>
    public class VCSContentDetail
    {
        public int id;
        public string title;
        public string body;
        public DateTime? date;
        public List<VCSContentProduct> products = new List<VCSContentProduct>(0);
        public List<string> tags = new List<string>(0);
        public string file_url;
        public string file_md5;

        public VCSContentDetail(dynamic json)
        {
            // The id is read without a ContainsKey check, unlike every other field, so the input
            // must contain it.
            id = (int)json["id"];
            title = json.ContainsKey("title") ? json["title"] : "";
            body = json.ContainsKey("body") ? json["body"] : "";
            // The date is parsed in the 'yyyy-MM-dd HH:mm:ss' form and stays null when the key is
            // absent. A value in any other form makes ParseExact throw.
            if (json.ContainsKey("date"))
                date = VCSDateTimeExtension.datetimeWithFull(json["date"]);
            if (json.ContainsKey("products"))
            {
                // Each product entry is passed to VCSContentProduct as it stands. The products and
                // tags lists start empty, never null.
                foreach (var entry in json["products"])
                    products.Add(new VCSContentProduct(entry));
            }
            if (json.ContainsKey("tags"))
            {
                foreach (var entry in json["tags"])
                    tags.Add(entry);
            }
            if (json.ContainsKey("file_url"))
                file_url = json["file_url"];
            if (json.ContainsKey("file_md5"))
                file_md5 = json["file_md5"];
        }

        public override string ToString()
        {
            string result = "";
            result += "id:" + id + "\n";
            result += "title:" + title + "\n";
            result += "products:" + String.Join(",", products) + "\n";
            result += "tags:" + String.Join(",", tags) + "\n";
            // The file fields are printed only when set, so entries taken from a list show no file
            // lines. Body and date are never printed.
            if (file_url != null) result += "file_url:" + file_url + "\n";
            if (file_md5 != null) result += "file_md5:" + file_md5 + "\n";
            return result;
        }
    }
}
