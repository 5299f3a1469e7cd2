/*
 * A notification that NotificationDatabase lists only while IsNotificationRequired is true.
 */
namespace HMI.Notification
{
    public interface IStatefulNotification : INotification
    {
        bool IsNotificationRequired { get; }
    }
}
