/*
 * Builds the body of a validation request as a list of products. Each product carries a serial
 * code, component IDs, an optional MAC address and a detail flag. ToJsonString wraps the
 * serialized list under a "products" key for sending, and ToString gives a multi-line text form.
 * The default constructors start every list empty, so both outputs work with no setup.
 */
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Web.Script.Serialization;

namespace Ralleria.VOCALOID.VCSLib
{
    /// <summary>
    /// 認証用リクエストのクエリを格納するクラス
    /// </summary>
    public class VCSValidationParam
    {
        /// <summary>
        /// 認証用のリクエストに必要な各種情報のリスト
        /// </summary>
        public List<VCSValidationParamProduct> products;

        /// <summary>
        /// インスタンス生成時にproductsという名前のリストを自動的に作るので、<br />
        /// 
        /// 名前を指定する必要はないが検証用かなにかが欲しいのであれば<br />
        /// 
        /// 明示的にリストを渡したコンストラクタから生成して下さい
        /// </summary>
        public VCSValidationParam() {
            products = new List<VCSValidationParamProduct>();
        }

        /// <summary>
        /// productsへ渡してほしいリスト情報が明示的にあるならこちらのコンストラクタを用いて下さい
        /// </summary>
        /// <param name="products"></param>
        public VCSValidationParam(List<VCSValidationParamProduct> products) {
            // Keeps the caller's list reference as it is. If it is null, ToJsonString produces
            // {"products":null}, and ToString throws when foreach reaches the null list.
            this.products = products;
        }

        /// <summary>
        /// HTTPリクエストにJSONを入力とするため、JSONに変化した文字列生成
        /// </summary>
        public string ToJsonString {
            get {
                var serializer = new JavaScriptSerializer();
                // JavaScriptSerializer writes public fields under their own names. Each product
                // therefore becomes an object with the keys serialCode, componentIDs, macAddress
                // and detail.
                string result = "{\"products\":" + serializer.Serialize(products) + "}";
                return result;
            }
        }

        public override string ToString() {
            var result = "";
            foreach (var product in products) {
                // Each product's text already ends in a newline, so adding another leaves a blank
                // line between products.
                result += product.ToString() + "\n";
            }
            return result;
        }
    }

    /// <summary>
    /// VCSValidationParamクラスのproductsフィールドに格納される情報
    /// </summary>
    [DebuggerDisplay("serialCode : {serialCode}, detail : {detail}")]
    public class VCSValidationParamProduct
    {
        /// <summary>
        /// シリアルコード
        /// </summary>
        public string serialCode;

        /// <summary>
        /// 入手したコンポネントのID
        /// </summary>
        public List<string> componentIDs;

        /// <summary>
        /// クライアントから送信したい場合は ":" 区切りの MACアドレス<br />
        /// 
        /// （nullまたはブランク文字列の場合は省略可）
        /// </summary>
        public string macAddress;

        /// <summary>
        /// コンポネントを取得するための文字列
        /// </summary>
        public bool detail;

        /// <summary>
        /// 空のコンポネント itentifier リストと共に VCSValidationParamProduct のインスタンスを初期化する
        /// </summary>
        public VCSValidationParamProduct() {
            // Starting with an empty list lets string.Join in ToString print "componentIDs:" with
            // nothing after it, instead of failing on null.
            componentIDs = new List<string>(0);
        }

        public override string ToString() {
            var result = "";
            result += "serialCode:" + serialCode + "\n";
            result += "componentIDs:" + string.Join(",", componentIDs) + "\n";
            // A null macAddress or serialCode is concatenated as an empty string.
            result += "macAddress:" + macAddress + "\n";
            result += "detail:" + detail + "\n";
            return result;
        }
    }
}
