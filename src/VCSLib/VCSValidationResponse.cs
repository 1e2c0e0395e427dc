/*
 * Parses the JSON text of a validation reply and turns each entry under data.products into a
 * VCSValidationProduct. ToString joins their text forms, separated by blank lines.
 */
using System.Collections.Generic;
using System.Web.Script.Serialization; 

namespace Ralleria.VOCALOID.VCSLib
{
    /// <summary>
    /// 認証用リクエストのレスポンスを格納するクラス
    /// </summary>
    public class VCSValidationResponse
    {
        /// <summary>
        /// バーチャルアシスタントのAPIサーバから返却されたJSONを受け取って<br />
        /// 
        /// このAPPが処理しやすい形に整形する
        /// </summary>
        /// <param name="jsonstring"></param>
        public VCSValidationResponse(string jsonstring) {
            // Created before parsing, so a reply without products leaves an empty list rather than
            // null.
            products = new List<VCSValidationProduct>(0);

            //JSONのオブジェクトからデータを取り出してボイスバンクの情報(レスポンスの product[n])を格納する
            var serializer = new JavaScriptSerializer();
            // JavaScriptSerializer returns JSON objects as dictionaries. A missing "data" key
            // therefore makes the indexer throw, while a missing "products" key only skips the
            // loop.
            dynamic reader = serializer.DeserializeObject(jsonstring);
            if (reader["data"].ContainsKey("products")) {
                foreach (var response in reader["data"]["products"])
                {
                    products.Add(new VCSValidationProduct(response));
                }
            }
        }

        /// <summary>
        /// ボイスバンク情報を格納するリスト
        /// </summary>
        public List<VCSValidationProduct> products;

        public override string ToString() {
            var result = "";
            foreach (var product in products) {
                result += product.ToString() + "\n";
            }
            return result;
        }
    }
}
