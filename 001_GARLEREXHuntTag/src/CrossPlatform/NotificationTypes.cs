/*
 * Event data for a notification's title and message, plus the message type of a push message.
 */
using System;

namespace GARLEREX.HuntTag.CrossPlatform
{
    public class NotificationEventArgs : EventArgs
    {
        public string Title { get; set; }
        public string Message { get; set; }
    }

    public class PushNotificationMessage
    {
        public string MessageType { get; set; }
    }
}
