/*
 * Takes the current notification list and has an on/off switch.
 */
using System.Collections.Generic;

namespace HMI.Notification
{
    public interface INotifier
    {
        bool NotificationsEnabled { get; set; }

        void HandleCurrentNotifications(List<INotification> notifications);
    }
}
