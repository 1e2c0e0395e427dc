/*
 * Holds the status block of a server reply: a status string, a message and a numeric code parsed
 * from a string field. Each category check divides the code by 1000, so the last three digits are
 * ignored. For example, 200001 gives 200 and counts as success, and 404002 gives 404, which counts
 * as both not found and client error.
 */
namespace Ralleria.VOCALOID.VCSLib
{
    /// <summary>
    /// ローカル版バーチャルアシスタントのAPIサーバから返却されたHTTPレスポンスのステータス情報を格納するクラス
    /// </summary>
    public class VCSServerStatusResponse
    {
        /// <summary>
        /// 各フィールドのJSON文字列から各種フィールドへ値を格納するコンストラクタ<br />
        /// 
        /// 必要なフィールドはAPIの仕様上、status, code(number型として解釈するとエラーとなるフィールドがあるため<br />
        /// String型で解釈する)、messageが必要になるためこれらの情報は最低限返却される必要がある
        /// </summary>
        /// <param name="json">HTTPレスポンスから返却されたJSON文字列</param>
        public VCSServerStatusResponse(dynamic json) {
            status = json["status"];

            // The code is read as a string and parsed afterwards rather than read as a number
            // directly.
            string strCode = json["code"];

            try {
                code = int.Parse(strCode);
            }
            catch {
                // Any code that int.Parse rejects (null, empty, non-digits or too large) becomes
                // 499999. That divides to 499, so isClientError is true and isSuccess and
                // isNotFound are false.
                code = 499999;
            }
            message = json["message"];
        }

        public override string ToString() {
            var result = "";
            result += "status:" + status + "\n";
            result += "code:" + code + "\n";
            result += "message:" + message + "\n";
            return result;
        }

        /// <summary>
        /// サーバーステータス
        /// </summary>
        private string status;

        /// <summary>
        /// ステータスコード
        /// </summary>
        /// <remarks>
        /// レスポンスJSONにはステータスコードに対応して数値より大きい記号が付与されている場合があるため<br />
        /// int型ではなく一度String型でデータを取得して数値に変換して利用すること
        /// </remarks>
        public int code;

        /// <summary>
        /// サーバーステータスメッセージ
        /// </summary>
        private string message;

        /// <summary>
        /// サーバから返却された各種情報がエラー無く返却されている場合は真を返却し ve.codeが正常の場合にTrueを返す
        /// </summary>
        public bool isSuccess
        {
            get
            {
                // Integer division, so success covers every code from 200000 through 299999.
                var category = code / 1000;
                if (200 <= category && category < 300)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// サーバから返却したAPIのステータスが見つからないことを示す場合は真を返却する
        /// </summary>
        public bool isNotFound
        {
            get
            {
                // True only for codes 404000 through 404999. Those codes also make isClientError
                // true.
                return code / 1000 == 404;
            }
        }

        /// <summary>
        /// サーバから返却したAPIのステータスがクライアントエラーを示す場合は真を返却する
        /// </summary>
        public bool isClientError
        {
            get
            {
                // Covers codes 400000 through 499999, which includes the fallback value used for
                // unparseable codes.
                var category = code / 1000;
                if (400 <= category && category < 500)
                {
                    return true;
                }
                return false;
            }
        }
    }
}
