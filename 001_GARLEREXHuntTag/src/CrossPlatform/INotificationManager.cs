/*
 * Declares notification handling: initialize, send with an optional time, receive, and a
 * NotificationReceived event.
 */
using System;

namespace GARLEREX.HuntTag.CrossPlatform;

public interface INotificationManager
{
    event EventHandler NotificationReceived;

    void Initialize();
    void SendNotification(string title, string message, DateTime? notifyTime = default(DateTime?));
    void ReceiveNotification(string title, string message);
}
