/*
 * Holds one voice-library product entry read from a deserialized JSON dictionary and prints it as
 * text. The constructor sets each of three string fields from its key, or to an empty string when
 * the key is absent.
 */
using System;
using System.Web.Script.Serialization;

namespace Ralleria.VOCALOID.VCSLib
{
    /// <summary>
    /// 音声ライブラリ製品情報
    /// </summary>
    public class VCSContentProduct
    {
        /// <summary>
        /// DrP名
        /// </summary>
        public String drp;
        /// <summary>
        /// 製品名(日本語）
        /// </summary>
        public String jp_name;
        /// <summary>
        /// 製品名（英語）
        /// </summary>
        public String en_name;

        /// <summary>
        /// json must support ContainsKey and string indexing, such as the dictionary
        /// JavaScriptSerializer returns.
        /// </summary>
        public VCSContentProduct(dynamic json)
        {
            if (json.ContainsKey("drp"))
                drp = json["drp"];
            else
                drp = "";

            if (json.ContainsKey("jp_name"))
                jp_name = json["jp_name"];
            else
                jp_name = "";

            if (json.ContainsKey("en_name"))
                en_name = json["en_name"];
            else
                en_name = "";
        }

        /// <summary>
        /// Writes one "key:value\n" line per non-empty field, in the order drp, jp_name, en_name.
        /// For example, with only jp_name set to "A" the result is "jp_name:A\n".
        /// </summary>
        public override string ToString()
        {
            string ret = "";
            if (drp.Length > 0)
            {
                ret = ret + "drp:" + drp + "\n";
            }
            if (jp_name.Length > 0)
            {
                ret = ret + "jp_name:" + jp_name + "\n";
            }
            if (en_name.Length > 0)
            {
                ret = ret + "en_name:" + en_name + "\n";
            }
            return ret;
        }
    }
}
