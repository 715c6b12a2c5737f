/*
 * Abstract base exception whose subclasses must supply a message and an inner exception.
 */
using System;

namespace GARLEREX.HuntTag.Exceptions
{
    public abstract class HuntTagBaseException : Exception
    {
        public HuntTagBaseException(string message, Exception ex) : base(message, ex) { }
    }
}
