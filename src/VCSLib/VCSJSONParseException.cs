/*
 * Keeps the status code and the unparsed body text so a caller can inspect what the server sent.
 * The message itself includes only the status.
 */
using System;

namespace Ralleria.VOCALOID.VCSLib
{
    /// <summary>
    /// 応答本文をJSONとして解釈できなかった
    /// </summary>
    public class VCSJSONParseException : Exception
    {
        public int statusCode;
        public string jsonstring;

        public VCSJSONParseException(int statusCode, string jsonstring)
            : base("JSON parse error (HTTP status " + statusCode + ")")
        {
            this.statusCode = statusCode;
            this.jsonstring = jsonstring;
        }
    }
}
