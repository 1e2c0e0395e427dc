using System;
using System.Net;
using System.Threading;
using System.Web.Script.Serialization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Ralleria.VOCALOID.VCSLib
{
	/// <summary>
	/// VCSServerAPI から発生する結果を格納する
	/// </summary>
	public class VCSResult
	{
		private enum Result
		{
			success = 0,
			failure,
		}
		private Result result;

		/// <summary>
		/// 発生した例外
		/// </summary>
		public Exception ex;

		/// <summary>
		/// VCSResult クラスの新しいインスタンスを初期化する
		/// </summary>
		public VCSResult() {
			result = Result.success;
		}

		/// <summary>
		/// 例外の情報を指定して VCSResult クラスの新しいインスタンスを初期化する
		/// </summary>
		/// <param name="ex">例外</param>
		public VCSResult(Exception ex)
		{
			result = Result.failure;
			this.ex = ex;
		}

		/// <summary>
		/// 処理の結果が成功の場合は true、それ以外の場合は false の値
		/// </summary>
		public bool isSuccess { get { return result == Result.success; } }

		/// <summary>
		/// 処理の結果が失敗の場合は true、それ以外の場合は false の値
		/// </summary>
		public bool isFailure { get { return result == Result.failure; } }
	}

	/// <summary>
	/// バーチャルアシスタントから情報を取得するためのWebAPIへの接続を確立する機能を提供する
	/// </summary>
	public sealed class VCSServerAPI : VCSBaseAPI
	{
		/// <summary>
		/// VCSServerAPI クラスの共有インスタンスへの参照を返す
		/// </summary>
		/// <returns>VCSServerAPI クラスの共有インスタンスへの参照</returns>
		static public VCSServerAPI shared()
		{
			return _shared;
		}

		/// <summary>
		/// Webから情報を取得する際のタイムアウト時間<br />
		/// タイムアウトが発生すると義務システム側が提供されると取得失敗となる
		/// 既定値は 3秒
		/// </summary>
		public TimeSpan timeout = TimeSpan.FromSeconds(3);
		/// <summary>
		/// web API の AppKey
		/// 
		/// 現状はアプリに固定で埋め込みを行っているが、
		/// 
		/// 利用する開発者がアプリ公開前にwebapiホームページで申請を行い
		/// AppKey を考慮する必要がある
		/// </summary>
		public string appKey = "YOUR_APP_KEY";
		/// <summary>
		/// web API の AppSecret
		/// 
		/// 現状はアプリに固定で埋め込みを行っているが、
		/// 
		/// 利用する開発者がアプリ公開前にwebapiホームページで申請を行い
		/// AppSecret を考慮する必要がある
		/// </summary>
		public string appSecret = "YOUR_APP_SECRET";

		/// <summary>
		/// Singletonで動作させるためこのクラスの参照はshared()より取得できるようにしているためprivateとして定義
		/// </summary>
		private VCSServerAPI()
		{

		}

		///<summary>
		///署名を付与したAuthentication Headerをリクエストに追加する
		///</summary>
		///<param name = "req">リクエストオブジェクト</param>
		private void setAuthenticationHeader(ref Request req)
		{
			// The same timestamp goes into both the signature and the header, so it is read once
			// and reused for both.
			DateTime date = DateTime.Now;
			string signature_value = signature(req.method, canonicalURI(req), req.json, date);

			string base_header = "Signature AccessKey=" + appKey + ",";
			base_header += "Timestamp=" + date.unixTimeStampRepresentation() + ",";
			base_header += "Signature=" + signature_value;
			// TryAddWithoutValidation is used because the header value contains commas and an
			// equals sign in a format the typed header parsers would reject.
			req.client.DefaultRequestHeaders.TryAddWithoutValidation("X-Vapi-Content-Authorization", base_header);
		}

		///<summary>
		///署名生成メソッド
		///</summary>
		///<param name = "req">リクエストオブジェクト</param>
		private string canonicalURI(Request request)
		{
			// The host part is removed so the signed path matches what the server canonicalises on
			// its side.
			return request.uri(baseURL).AbsolutePath.Replace(hostURL, "");
		}

		///<summary>
		///署名生成メソッド
		/// 
		///VocaloidAI-WebAPI(baseAPI)との認証Headerは以下のようになる
        /// 
		///Authorization: Signature
		///AccessKey=<AccessKey>,
		///Timestamp=<UnixYyyy/mm/dd hh:mm:ss.fff>,
		///Signature=<Server API に対するリクエスト正規化文字列の SHA256 HMAC>;
		///
		///正規化文字列の SHA256 HMAC ダイジェストの作成方法を以下に示す。
		///正規化文字列の SHA256 HMAC ダイジェスト = SHA256(SecretKey,(SHA256(正規化文字列)))
		///</summary>
		///<param name = "method">HTTPメソッド GET | POST</param>
		///<param name = "canonicalURI">URI</param>
		///<param name = "requestBody">取得パラメータ</param>
		///<param name = "date">タイムスタンプ</param>
		private string signature(string method, string canonicalURI, string requestBody, DateTime date)
		{
			// The canonical string is hashed to a hex digest first, and that digest, not the raw
			// string, is the HMAC input under the secret.
			string header_value = VCSCrypto.sha256HexString(canonicalString(method, canonicalURI, requestBody, appKey, date));
			return VCSCrypto.hmacsha256HexString(header_value, appSecret);
		}

		///<summary>
		///署名生成メソッド
		///httpclientの仕様を考慮しURIは絶対URIではなく絶対URIのパス部分を利用する
		///正規化文字列は以下となる
		///
		///正規化文字列=<HTTP 要求メソッド>;
		///<絶対URIのパス部分>;
		///<要求の本体>;
		///<AccessKey>;
		///<タイムスタンプ>
		///</summary>
		///<param name = "method">HTTPメソッド GET | POST</param>
		///<param name = "canonicalURI">URI</param>
		///<param name = "requestBody">取得パラメータ</param>
		///<param name = "accessKey">Server認証用に決められた文字列</param>
		///<param name = "date">タイムスタンプ</param>
		static private string canonicalString(string httpMethod,
											  string canonicalURI,
											  string requestBody,
											  string accessKey,
											  DateTime date)
		{

			string body = "";
			// Each field is joined with a newline and the timestamp has no trailing newline, so
			// any change in order or separators breaks the server's signature check.
			body += httpMethod + "\n";
			body += canonicalURI + "\n";
			body += requestBody + "\n";
			body += accessKey + "\n";
			body += date.unixTimeStampRepresentation();

			return body;
		}

        public async Task<VCSNewsResponse> sendNewsRequest(VCSNewsParam param)
		{
			var request = buildGetRequest("news", param.queryString);
			request.client.Timeout = timeout;
			addBasicAuthorization(ref request.client, appKey, appSecret);

            try
            {
                var sendRequestResult = await sendRequestAsync(request);
                var result = sendRequestResult;
                if (result.isSuccess)
                {
                    try
                    {
                        return new VCSNewsResponse(result.jsonstring);
                    }
                    catch
                    {
                        // A body that fails to parse is reported with the HTTP status code and the
                        // raw text kept for diagnosis.
                        return new VCSNewsResponse(new VCSJSONParseException((int)result.message.StatusCode, result.jsonstring));
                    }
                }

                // Rethrowing here sends transport failures into the same catch, so every failure
                // comes back as a response object rather than an exception.
                throw result.ex;
            }
			catch (Exception ex)
			{
				return new VCSNewsResponse(ex);
			}
		}

		public VCSAppVersionResponse sendAppVersionRequest(VCSAppVersionParam param)
		{
			// Unlike the other calls this one adds no basic authorization and runs synchronously.
			var request = buildGetRequest("version_check/" + param.appname, "");
			request.client.Timeout = timeout;

			try
			{
				var result = sendRequest(request);
				if (result.isSuccess)
				{
					try
					{
						return new VCSAppVersionResponse(result.jsonstring);
					}
					catch
					{
						return new VCSAppVersionResponse(new VCSJSONParseException((int)result.message.StatusCode, result.jsonstring));
					}
				}

				throw result.ex;
			}
			catch (Exception ex)
			{
				return new VCSAppVersionResponse(ex);
			}

		}

		/// <summary>
		/// Web サーバからコンテンツの情報を取得する
		/// 
		/// コンテンツの情報を取得したい場合は public な VCSGetContentParam クラスを利用して取得を要求する
		/// 通信は HTTP GET
		/// </summary>
		/// <param name="param">サーバから取得する情報を格納した構造体</param>
		/// <returns>サーバに要求した情報についての結果</returns>
		public VCSContentResponse sendContentRequest(VCSContentParam param)
		{
			var request = buildGetRequest("contents", param.queryString);
			request.client.Timeout = timeout;
			addBasicAuthorization(ref request.client, appKey, appSecret);

			try
			{
				var result = sendRequest(request);
				if (result.isSuccess)
				{
					try
					{
						return new VCSContentResponse(result.jsonstring);
					}
					catch
					{
						return new VCSContentResponse(new VCSJSONParseException((int)result.message.StatusCode, result.jsonstring));
					}
				}

				throw result.ex;
			}
			catch (Exception ex)
			{
				return new VCSContentResponse(ex);
			}
		}

		/// <summary>
		/// コンテンツが格納されている Web サーバからコンテンツの詳細情報を取得する
		/// 
		/// 通信は HTTP POST
		/// 注意: コンテンツが一定以上のサイズの場合は通信が失敗する場合があるためタイムアウトは適切に設定することが望ましい
		/// </summary>
		public async Task<VCSContentDetailResponse> sendContentDetailRequest(VCSContentDetailParam param)
		{
			var serializer = new JavaScriptSerializer();
			var request = buildPostRequest("contents/" + param.id);
			// Only the key is sent in the body; the id travels in the path.
			request.json = serializer.Serialize(param.key);
			request.client.Timeout = timeout;
			addBasicAuthorization(ref request.client, appKey, appSecret);
			// The body must be assigned before this call, because the signature covers the
			// serialized JSON.
			setAuthenticationHeader(ref request);

            try
            {
                var sendRequestResult = await sendRequestAsync(request);
                var result = sendRequestResult;
                if (result.isSuccess)
                {
                    try
                    {
                        return new VCSContentDetailResponse(result.jsonstring);
                    }
                    catch
                    {
                        return new VCSContentDetailResponse(new VCSJSONParseException((int)result.message.StatusCode, result.jsonstring));
                    }
                }

                throw result.ex;
            }
			catch (Exception ex)
			{
				return new VCSContentDetailResponse(ex);
			}
		}

		/// <summary>
		/// Created once when the type is first used; shared() always returns this instance.
		/// </summary>
		private static VCSServerAPI _shared = new VCSServerAPI();
	}
}
