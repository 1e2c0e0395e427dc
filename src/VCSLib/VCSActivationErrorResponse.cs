/*
 * Turns the JSON body of a failed activation reply, shaped as an "error" object holding "code" and
 * "message", into an error code and message, and ToString renders both as labelled lines.
 */
using System.Web.Script.Serialization;

namespace Ralleria.VOCALOID.VCSLib
{
    /// <summary>
    /// VCS認証処理でエラーが発生した時に返されるエラーレスポンス
    /// </summary>
    public class VCSActivationErrorResponse
    {
        /// <summary>
        /// エラーコード
        /// </summary>
        public int errorCode;

        /// <summary>
        /// エラーメッセージ
        /// </summary>
        public string errorMessage;

        public VCSActivationErrorResponse(string jsonstring)
        {
            // Only the exact text "null" skips parsing and gives code 0 with an empty message; any
            // other text is parsed, so invalid JSON or a missing key throws here.
            if (jsonstring != "null")
            {
                // json解析
                JavaScriptSerializer deserializer = new JavaScriptSerializer();
                dynamic dso = deserializer.DeserializeObject(jsonstring);
                errorCode = (int)dso["error"]["code"];
                errorMessage = (string)dso["error"]["message"];
            }
            else
            {
                errorCode = 0;
                errorMessage = "";
            }
        }

        public override string ToString()
        {
            string ret = "";
            ret += "errorCode:" + errorCode + "\n";
            ret += "errorMessage:" + errorMessage + "\n";
            return ret;
        }
    }
}
