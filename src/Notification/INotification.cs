/*
 * A message with a timestamp that can be acknowledged.
 */
using System;

namespace HMI.Notification
{
    public interface INotification
    {
        DateTime Timestamp { get; }
        string Message { get; }
        void Acknowledge();
    }
}
