/*
 * Abstract exception that keeps a settable URL beside the message and inner exception, and does
 * not derive from HuntTagBaseException.
 */
using System;

namespace GARLEREX.HuntTag.Exceptions
{
    public abstract class HuntTagBaseUrlException : Exception
    {
        public string Url { get; set; }

        public HuntTagBaseUrlException(string url, string message, Exception ex) : base(message, ex) => Url = url;
    }
}
