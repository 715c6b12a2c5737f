/*
 * Another exception on the URL-carrying base that only forwards the URL, message and inner
 * exception.
 */
using System;

namespace GARLEREX.HuntTag.Exceptions
{
    [Serializable]
    public class HuntTagUnauthorizedException : HuntTagBaseUrlException
    {
        public HuntTagUnauthorizedException(string url, string message, Exception ex) : base(url, message, ex) { }
    }
}
