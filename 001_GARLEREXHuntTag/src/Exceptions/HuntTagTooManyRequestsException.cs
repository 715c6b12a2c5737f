/*
 * Exception on the URL-carrying base that adds no state and only forwards the URL, message and
 * inner exception.
 */
using System;

namespace GARLEREX.HuntTag.Exceptions
{
    [Serializable]
    public class HuntTagTooManyRequestsException : HuntTagBaseUrlException
    {
        public HuntTagTooManyRequestsException(string url, string message, Exception ex) : base(url, message, ex) { }
    }
}
