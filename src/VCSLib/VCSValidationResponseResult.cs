/*
 * Holds one outcome of a validation request. The two-argument constructor takes the parsed success
 * body or error body, with the other left null. The exception constructor passes the failure on to
 * VCSResult.
 */
using System;

namespace Ralleria.VOCALOID.VCSLib
{
    /// <summary>
    /// ライセンス検証の結果。2xxなら response、それ以外の応答なら errorResponse が入る
    /// </summary>
    public class VCSValidationResponseResult : VCSResult
    {
        public VCSValidationResponse response;
        public VCSActivationErrorResponse errorResponse;

        public VCSValidationResponseResult(VCSValidationResponse response, VCSActivationErrorResponse errorResponse)
        {
            this.response = response;
            this.errorResponse = errorResponse;
        }

        public VCSValidationResponseResult(Exception ex) : base(ex) { }
    }
}
