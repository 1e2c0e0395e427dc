/*
 * Builds a news item from a parsed JSON object addressed by string keys and renders it as text.
 * The constructor reads id, title, body and date directly. It fills products, tags and images only
 * when those keys are present, so each list stays empty otherwise. ToString prints one field per
 * line.
 */
using System;
using System.Collections.Generic;


namespace Ralleria.VOCALOID.VCSLib
{
    public class VCSNewsDetail
    {
        /// <summary>
        /// コンテンツID
        /// </summary>
        public int id;
        /// <summary>
        /// コンテンツタイトル
        /// </summary>
        public string title;
        /// <summary>
        /// コンテンツ
        /// </summary>
        public string body;
        /// <summary>
        /// いつのニュースなのか
        /// </summary>
        public DateTime date;
        /// <summary>
        /// ジャンル
        /// </summary>
        public List<VCSContentProduct> products=new List<VCSContentProduct>(0);
        /// <summary>
        /// タグ
        /// </summary>
        public List<string> tags=new List<string>(0);
        /// <summary>
        /// ニュースはImageを複数登録できます
        /// </summary>
        public List<string> images=new List<string>(0);
        /// <summary>
        /// 別サイト記事で参照している場合
        /// </summary>
        public string article_url = null;
        /// <summary>
        /// The json object must support string indexing and ContainsKey; id, title, body and date
        /// have no presence check.
        /// </summary>
        public VCSNewsDetail(dynamic json)
        {
            id = (int)json["id"];
            title = json["title"];
            body = json["body"];
            // The raw date value is passed to VCSDateTimeExtension.datetimeWithFull for
            // conversion.
            date = VCSDateTimeExtension.datetimeWithFull(json["date"]);
            if (json.ContainsKey("products"))
            {
                foreach(var entry in json["products"])
                {
                    // Each product entry is wrapped in its own VCSContentProduct.
                    products.Add(new VCSContentProduct(entry));
                }
            }

            if (json.ContainsKey("tags"))
            {
                foreach (var entry in json["tags"])
                {
                    // Entries are added as they are, so each tag is expected to be a string.
                    tags.Add(entry);
                }
            }

            if (json.ContainsKey("images"))
            {
                foreach (var entry in json["images"])
                {
                    images.Add(entry);
                }
            }
            if (json.ContainsKey("article_url"))
            {
                article_url = json["article_url"];
            }
            else
            {
                // A missing key gives an empty string rather than null.
                article_url = "";
            }
        }
        public override string ToString()
        {
            string result = "";
            result += "id:" + this.id + "\n";
            result += "title:" + this.title + "\n";
            result += "body:" + this.body + "\n";
            result += "date:" + this.date + "\n";
            // String.Join renders each product through its own ToString.
            result += "products:" + String.Join(",", this.products) + "\n";
            result += "tags:" + String.Join(",", this.tags) + "\n";
            result += "images:" + String.Join(",", this.images) + "\n";
            // The article_url line is skipped only when the key held a null value.
            if (this.article_url != null)
            {
                result += "article_url:" + this.article_url + "\n";
            }
            return result;
        }
    }
}
