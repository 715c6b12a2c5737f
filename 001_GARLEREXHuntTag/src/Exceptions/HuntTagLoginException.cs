/*
 * Login exception with a read-only flag, set only in the constructor, that a catcher can check to
 * decide whether the message is shown to the user.
 */
using System;

namespace GARLEREX.HuntTag.Exceptions
{
    [Serializable]
    public class HuntTagLoginException : HuntTagBaseException
    {
        private readonly bool _showMessageToUser;

        public bool ShowMessageToUser => _showMessageToUser;

        public HuntTagLoginException(bool showMessageToUser, string message, Exception ex) : base(message, ex) => _showMessageToUser = showMessageToUser;
    }
}
