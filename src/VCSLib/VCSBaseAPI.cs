/*
 * Builds HTTP requests against a configurable base URL, sends them, and wraps the outcome in an
 * APIResult instead of throwing. Subclasses call buildGetRequest or buildPostRequest, which give
 * each Request its own HttpClient with the User-Agent header built from userAgentAppName and
 * userAgentSubAppName. They then fill in query or json and pass the request to sendRequest or
 * sendRequestAsync. sendRequest joins baseURL with the escaped path and query, reads the whole
 * response body as text, and decides success or failure mainly from whether a body arrived.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Threading;

namespace Ralleria.VOCALOID.VCSLib
{
    /// <summary>
    /// APIのベーシッククラス
    /// </summary>
    public class VCSBaseAPI
    {
        /// <summary>
        /// APIリクエスト先
        /// </summary>
        public string baseURL;

        /// <summary>
        /// VOCALOIDのアプリケーション名。ユーザーエージェント生成のベースとして利用されます（例：vocaloid editor/5.0）
        /// </summary>
        public string userAgentAppName;

        /// <summary>
        /// subアプリケーション名。user agentの２つ目の情報として（VOCALOIDのアプリケーション名）/（subアプリケーション名）、として利用されます。
        /// 言語パック出力などを行う公式プラグインの場合は、言語パックをここに入れてください。
        /// </summary>
        public string userAgentSubAppName;

        /// <summary>
        /// VOCALOIDの一番基本となるユーザーエージェント
        /// </summary>
        public const string editorUserAgent = "vocaloid editor/5.0";

        /// <summary>
        /// クリップボードにコピーするスレッド
        /// </summary>
        public Dispatcher dispatcher = null;

        /// <summary>
        /// HTTP API query用のユーザーエージェント
        /// </summary>
        public string userAgent
        {
            get
            {
                var version = Environment.OSVersion;
                string subAppName = "";
                if (this.userAgentSubAppName != null)
                {
                    subAppName = this.userAgentSubAppName;
                }
                // Example: with the default app name and userAgentSubAppName "X", the result is
                // "vocaloid editor/5.0 (" plus the OS version string plus ")/X". When the sub name
                // is null, the string ends with the bare slash.
                return this.userAgentAppName + " (" + version.VersionString + ")/" + subAppName;
            }
        }

        /// <summary>
        /// ホストURL（clipboard用）
        /// </summary>
        public string hostURL
        {
            get
            {
                string[] splitProtocol = baseURL.Split(new string[] { "://" }, StringSplitOptions.None);
                string[] splitPath = splitProtocol[1].Split(new string[] { "/" }, StringSplitOptions.None);
                if (splitPath.Length > 0)
                {
                    return splitProtocol[0] + "://" + splitPath[0];
                }
                else
                {
                    return baseURL;
                }
            }
        }

        protected VCSBaseAPI()
        {
            // The default target is a local server on port 3000; callers change the public baseURL
            // field to point elsewhere.
            this.baseURL = "http://localhost:3000";
            this.userAgentAppName = editorUserAgent;
        }

        public void IsMainThread()
        {
        }

        public void IsNotMainThread()
        {
        }

        /// <summary>
        /// デフォルトで必要なヘッダのセットアップを行います
        /// </summary>
        private void setDefaultHeader(ref System.Net.Http.HttpClient client)
        {
            // TryAddWithoutValidation stores the value, with its parentheses and slashes, without
            // HttpClient's header format checks.
            client.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", userAgent);
        }

        //----------------------------
        /// <summary>
        /// GETリクエスト生成を行う
        /// </summary>
        protected Request buildGetRequest(string path, string query)
        {
            // Each request gets a fresh HttpClient, so headers added later through
            // addBasicAuthorization affect only this request.
            var req = new Request();
            req.client = new HttpClient();
            setDefaultHeader(ref req.client);
            req.path = path;
            req.method = "GET";
            req.query = query;
            return req;
        }

        /// <summary>
        /// POSTリクエスト生成を行う
        /// </summary>
        protected Request buildPostRequest(string path)
        {
            // json is left null here. The caller must set req.json before sendRequest, because the
            // POST body is built from it.
            var req = new Request();
            req.client = new HttpClient();
            setDefaultHeader(ref req.client);
            req.path = path;
            req.method = "POST";
            return req;
        }

        /// <summary>
        /// リクエストのURLエンコード
        /// </summary>
        private static string URLEscape(string s)
        {
            // Escapes the whole path-and-query with EscapeUriString, which leaves '+' as is, then
            // replaces each '+' with its lowercase hex escape. For example, "a+b" becomes "a%2b",
            // so form-style decoding does not read the plus as a space.
            string plus_char = "+";
            string unreservedChars = System.Uri.EscapeUriString(s);
            foreach (char bchar in plus_char.ToCharArray())
            {
                string hexStr = bchar.ToString();
                int hexoctd = System.Convert.ToInt32(bchar);
                string unreservedChar = "%" + string.Format("{0:x2}", hexoctd);
                unreservedChars = unreservedChars.Replace(hexStr, unreservedChar);
            }
            return unreservedChars;
        }

        /// <summary>
        /// リクエストを送信して結果を受け取る
        /// </summary>
        /// <param name="req">送信したいリクエスト</param>
        protected APIResult sendRequest(Request req)
        {
            // The URI is built before the try block, so an exception while building it, such as
            // from an invalid baseURL, reaches the caller instead of becoming a failed APIResult.
            var uri = req.uri(baseURL);
            try
            {
                System.Net.Http.HttpResponseMessage message;
                switch (req.method)
                {
                    case "POST":
                        var content = new System.Net.Http.StringContent(req.json, System.Text.Encoding.UTF8, "application/json");
                        // .Result blocks the calling thread until the response arrives;
                        // sendRequestAsync moves that wait off the caller's thread.
                        message = req.client.PostAsync(uri, content).Result;
                        break;
                    case "GET":
                        message = req.client.GetAsync(uri).Result;
                        break;
                    default:
                        // An unknown method string ends up as a failed APIResult through the catch
                        // below.
                        throw new Exception("not support method: " + req.method);
                }
                string jsonstring = message.Content.ReadAsStringAsync().Result;
                // A non-success status counts as failure only when the body is empty or the
                // literal "null". That failure carries a VCSHttpResponseException holding the
                // numeric status code. A non-success status with any other body, for example a 404
                // with a JSON error object, still yields a success-state result, so callers must
                // check message.StatusCode themselves.
                if (message.IsSuccessStatusCode == false)
                {
                    if (jsonstring == "null" || jsonstring == "")
                    {
                        return new APIResult(new VCSHttpResponseException((int)message.StatusCode));
                    }
                }
                return new APIResult(message, jsonstring);
            }
            catch (HttpRequestException ex)
            {
                // Both handlers turn the exception into a failed APIResult, so nothing thrown
                // inside the try leaves sendRequest.
                return new APIResult(ex);
            }
            catch (Exception ex)
            {
                return new APIResult(ex);
            }
        }

        protected async Task<VCSBaseAPI.APIResult> sendRequestAsync(Request req)
        {
            // Runs the blocking sendRequest on a thread-pool thread and awaits it, so the caller's
            // thread is free while the HTTP call waits.
            var request = await Task.Run(() => sendRequest(req));
            return request;
        }

        /// <summary>
        /// basic認証の認証文字列をクライアントにセットする
        /// </summary>
        public void addBasicAuthorization(ref System.Net.Http.HttpClient client, string username, string password)
        {
            // Example: username "u" and password "p" give "u:p", which is passed to
            // VCSCrypto.Base64Encode and prefixed with "Basic ". Because the header goes into
            // DefaultRequestHeaders, it is sent with every request made through that client.
            var encodeTarget = username + ":" + password;
            var encodedString = "Basic " + VCSCrypto.Base64Encode(encodeTarget);
            client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", encodedString);
        }


        /// <summary>
        /// リクエスト
        /// </summary>
        protected class Request
        {
            public HttpClient client;
            public string path;
            public string method;
            public string query;
            public string json;
            public Uri uri(string baseURL)
            {
                String param = "";
                if (query != null && query.Length > 0)
                {
                    param = path + "?" + query;
                }
                else
                {
                    param = path;
                }
                return new Uri(baseURL + "/" + URLEscape(param));
            }
            public override string ToString()
            {
                // Lists only the fields that are not null, one per line.
                string text = "";
                if (path != null)
                {
                    text += "path:" + path + "\n";
                }
                if (method != null)
                {
                    text += "method:" + method + "\n";
                }
                if (query != null)
                {
                    text += "query:" + query + "\n";
                }
                if (json != null)
                {
                    text += "json:" + json + "\n";
                }
                return text;
            }
        }

        /// <summary>
        /// APIリクエストの結果。応答本文を受け取れた場合はsuccess状態になります
        /// </summary>
        public class APIResult
        {
            enum Result
            {
                success,
                failure
            }
            /// <summary>
            /// Set once by the constructor that is used: the message-and-body constructor means
            /// success, the exception constructor means failure, so exactly one of isSuccess and
            /// isFailure is true.
            /// </summary>
            Result result;
            /// <summary>
            /// 成功時に受け取ったHTTPメッセージ結果
            /// </summary>
            public HttpResponseMessage message;
            /// <summary>
            /// 成功時に受け取ったHTTPボディの文字列結果
            /// </summary>
            public string jsonstring;
            /// <summary>
            /// 失敗時に受け取った例外
            /// </summary>
            public Exception ex;

            public APIResult(HttpResponseMessage message, String jsonstring)
            {
                result = Result.success;
                this.message = message;
                this.jsonstring = jsonstring;
            }
            public APIResult(Exception ex)
            {
                result = Result.failure;
                this.ex = ex;
            }
            /// <summary>
            /// 成功したリクエストかどうか
            /// </summary>
            public bool isSuccess
            {
                get { return result == Result.success; }
            }
            /// <summary>
            /// 失敗したリクエストかどうか
            /// </summary>
            public bool isFailure
            {
                get { return result == Result.failure; }
            }
        }
    }
}
