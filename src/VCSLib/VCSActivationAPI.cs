/*
 * Sends the licence validation request to the activation server as a synchronous POST through the
 * base class's request helpers. Every outcome, including exceptions, is turned into a
 * VCSValidationResponseResult instead of being thrown. The single instance is reached through
 * shared(), and its timeout is applied to each request's client just before sending.
 */
using System;

namespace Ralleria.VOCALOID.VCSLib
{
    /// <summary>
    /// ライセンス認証サーバーへの接続
    /// </summary>
    public sealed class VCSActivationAPI : VCSBaseAPI
    {
        static public VCSActivationAPI shared()
        {
            return _shared;
        }

        public TimeSpan timeout = TimeSpan.FromSeconds(3);

        private VCSActivationAPI()
        {
        }

        /// <summary>
        /// シリアルコードとコンポーネントIDの有効性を問い合わせる（HTTP POST、同期）
        /// </summary>
        public VCSValidationResponseResult sendValidateRequest(VCSValidationParam param)
        {
            var request = buildPostRequest("validation");
            request.json = param.ToJsonString;
            // The timeout is set per request, so a change to the field affects only later calls.
            // The default is three seconds.
            request.client.Timeout = timeout;

            try
            {
                var result = sendRequest(request);
                if (result.isSuccess)
                {
                    try
                    {
                        if (result.message.IsSuccessStatusCode)
                        {
                            return new VCSValidationResponseResult(new VCSValidationResponse(result.jsonstring), null);
                        }
                        return new VCSValidationResponseResult(null, new VCSActivationErrorResponse(result.jsonstring));
                    }
                    catch
                    {
                        // Any failure while building the response object from the body, for either
                        // status, is reported as a JSON parse error carrying the HTTP status and
                        // the raw body.
                        return new VCSValidationResponseResult(new VCSJSONParseException((int)result.message.StatusCode, result.jsonstring));
                    }
                }

                // A failed send rethrows its exception into the catch below, so that failure also
                // ends up inside the returned result.
                throw result.ex;
            }
            catch (Exception ex)
            {
                return new VCSValidationResponseResult(ex);
            }
        }

        private static VCSActivationAPI _shared = new VCSActivationAPI();
    }
}
