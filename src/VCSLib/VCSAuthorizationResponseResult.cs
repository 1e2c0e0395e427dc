using System;

namespace Ralleria.VOCALOID.VCSLib
{
    /// <summary>
    /// Holds either a reply pair from the server or the exception that stopped the request; which
    /// fields are set depends on the constructor used.
    /// </summary>
    public class VCSAuthorizationResponseResult : VCSResult
    {
        /// <summary>
        /// 認証応答
        /// </summary>
        public VCSAuthorizationResponse response;

        /// <summary>
        /// エラー応答
        /// </summary>
        public VCSActivationErrorResponse errorResponse;


        /// <summary>
        /// コンストラクタ（応答指定）
        /// </summary>
        /// <param name="response">認証応答</param>
        /// <param name="errorResponse">エラー応答</param>
        public VCSAuthorizationResponseResult(VCSAuthorizationResponse response, VCSActivationErrorResponse errorResponse)
        {
            // Both replies are stored as passed, with no check for null.
            this.response = response;
            this.errorResponse = errorResponse;
        }

        /// <summary>
        /// コンストラクタ（例外指定）
        /// </summary>
        /// <param name="ex">発生した例外</param>
        public VCSAuthorizationResponseResult(Exception ex) : base(ex) { }
    }
}
