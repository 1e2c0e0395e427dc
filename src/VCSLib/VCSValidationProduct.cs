/*
 * Turns the parsed JSON dictionary from the license validation server into a product record
 * holding the serial code, an optional time limit and a list of validation results, and renders it
 * back as text.
 */
using System;
using System.Collections.Generic;

using System.Runtime.Serialization.Json;

namespace Ralleria.VOCALOID.VCSLib
{
    public class VCSValidationProduct
    {
        /// <summary>
        /// Null when the "serialCode" entry is not a string, because of the as-cast.
        /// </summary>
        public String serialCode;
        public DateTime? timeLimit;
        public List<VCSValidationResult> results;


        /// <summary>
        /// ライセンス認証サーバーからのjsonをC#オブジェクト化
        /// </summary>
        public VCSValidationProduct(dynamic json)
        {
            // Created first so that results is never null, even when the JSON has no "results"
            // key.
            this.results = new List<VCSValidationResult>(0);

            // （１）ライセンスキー
            {
                this.serialCode = json["serialCode"] as String;
            }

            // （２）タイムリミット
            {
                if (json.ContainsKey("timeLimit"))
                {
                    //正常動作時にタイムリミットあり
                    var timeLimit = json["timeLimit"];
                    // An empty string counts as no time limit, so the field stays null.
                    if (timeLimit.Length > 0)
                    {
                        this.timeLimit = VCSDateTimeExtension.datetimeWithJPN(timeLimit);
                    }
                }
            }

            // （３）
            {
                if(json.ContainsKey("results"))
                {
                    foreach(var result in json["results"])
                    {
                        this.results.Add(new VCSValidationResult(result));
                    }
                }
            }
        }


        public override string ToString()
        {
            String str = "";

            str += "serialCode:"+this.serialCode+"\n";
            if (this.timeLimit != null)
            {
                // The time limit line is left out when there is no limit.
                str += "timeLimit:" + ((DateTime)this.timeLimit).ISO8601ExtendedRepresentation() + "\n";
            }
            foreach(var result in this.results)
            {
                str += result.ToString() + "\n";
            }

            return str;
        }
    }
}
