/*
 * An exception that carries only an HTTP status code and builds its message from it, such as 'HTTP
 * status 404'.
 */
using System;

namespace Ralleria.VOCALOID.VCSLib
{
    /// <summary>
    /// 本文の無い非2xxのHTTP応答
    /// </summary>
    public class VCSHttpResponseException : Exception
    {
        public int statusCode;

        public VCSHttpResponseException(int statusCode)
            : base("HTTP status " + statusCode)
        {
            this.statusCode = statusCode;
        }
    }
}
