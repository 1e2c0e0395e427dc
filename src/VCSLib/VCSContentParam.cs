/*
 * Collects optional filters for the content list API and turns them into a query string and a
 * readable dump. Only fields that have a value become query terms, and each list element adds its
 * own term, so an untouched instance produces an empty query. Nullable types mark "not given",
 * letting the server fall back to its defaults for page size, page and sort order.
 */
namespace Ralleria.VOCALOID.VCSLib
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// コンテンツ一覧API用のパラメータ
    /// </summary>
    public class VCSContentParam
    {
        //----------------------------
        //　取得条件
        //----------------------------
        /// <summary>
        /// 一度に取得するアイテム数。省略すると10。１〜50を指定可能[可変]
        /// </summary>
        public int? num;

        /// <summary>
        /// 取得したいページ数。省略すると１ページ目。[可変]
        /// </summary>
        public int? page;

        /// <summary>
        /// trueにすると投稿日時順ソートを降順にする。falseだと昇順、省略すると昇順。
        /// </summary>
        public bool? date_sort;


        /// <summary>
        /// タグによる検索。配列で指定する。
        /// </summary>
        public List<string> tags;

        /// <summary>
        /// DRPによる絞り込み。配列で指定する
        /// </summary>
        public List<string> drps;

        /// <summary>
        /// 指定日より古い投稿を探す。タイムスタンプで与える。[可変]
        /// </summary>
        public DateTime? date_lator;

        //----------------------------
        //　初期化
        //----------------------------
        /// <summary>
        /// 初期化
        /// </summary>
        public VCSContentParam()
        {
            // The lists start empty rather than null. An untouched instance therefore adds no
            // tags[] or drps[] terms, yet ToString still prints empty "tag:" and "drp:" lines.
            this.tags = new List<string>(0);
            this.drps = new List<string>(0);
        }

        //----------------------------
        //　請求
        //----------------------------
        /// <summary>
        /// １ページ分の情報を要求するためのクエリ文字列を取得する。
        /// </summary>
        public string queryString
        {
            get
            {
                // Example: num=20, page=2, date_sort=true and tags ["a","b"] give
                // "num=20&page=2&date_sort=desc&tags[]=a&tags[]=b". Values are appended as they
                // are, without escaping. When nothing is set, the result is an empty string.
                var queries = new List<string>(0);
                if (num.HasValue)
                {
                    queries.Add("num=" + num.Value);
                }
                if (page.HasValue)
                {
                    queries.Add("page=" + page.Value);
                }
                if (date_sort.HasValue)
                {
                    // true maps to "desc" and false to "asc"; null omits the term entirely.
                    queries.Add("date_sort=" + (date_sort.Value == true ? "desc" : "asc"));
                }
                if (tags != null)
                {
                    foreach (var tag in tags)
                    {
                        // The tags[] key is repeated for every element, so several tags form an
                        // array of values; an empty list adds nothing.
                        queries.Add("tags[]=" + tag);
                    }
                }
                if (drps != null)
                {
                    foreach (var drp in drps)
                    {
                        queries.Add("drps[]=" + drp);
                    }
                }
                if (date_lator.HasValue)
                {
                    // The date is written through the FullRepresentation extension, the same form
                    // that ToString prints.
                    queries.Add("date_lator=" + date_lator.Value.FullRepresentation());
                }
                return String.Join("&", queries);
            }
        }

        /// <summary>
        /// 文字列表現
        /// </summary>
        public override string ToString()
        {
            // Unlike queryString, this prints date_sort as True or False rather than desc or asc,
            // and it joins the list elements with commas.
            string text = "";
            if (num.HasValue)
            {
                text += "num:" + num.Value + "\n";
            }
            if (page.HasValue)
            {
                text += "page:" + page.Value + "\n";
            }
            if (date_sort.HasValue)
            {
                text += "date_sort:" + date_sort.Value.ToString() + "\n";
            }
            if (tags != null)
            {
                text += "tag:" + String.Join(",", tags) + "\n";
            }
            if (drps != null)
            {
                text += "drp:" + String.Join(",", drps) + "\n";
            }
            if (date_lator.HasValue)
            {
                text += "date_lator:" + date_lator.Value.FullRepresentation() + "\n";
            }
            return text;
        }
    }
}
