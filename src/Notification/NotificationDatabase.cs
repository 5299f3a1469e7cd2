/*
 * Keeps two lock-guarded stores of notifications and merges them on request. Stateful ones are
 * registered once and reported only while IsNotificationRequired is true. Stateless ones are built
 * from a message and stay until acknowledged, which removes them. GetCurrentNotifications builds a
 * fresh list from both, newest first, taking each lock in turn, never nested.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace HMI.Notification
{
    public class NotificationDatabase
    {
        /// <summary>
        /// Contains uses Equals, so registering the same object twice keeps one entry; this class
        /// never removes registered items.
        /// </summary>
        public void RegisterStatefulNotification(IStatefulNotification isn)
        {
            lock (mRegisteredNotifications)
            {
                if (!mRegisteredNotifications.Contains(isn))
                {
                    mRegisteredNotifications.Add(isn);
                }
            }
        }

        public void CreateStatelessNotification(string message)
        {
            // Stamps the entry with DateTime.Now, in local time.
            CreateStatelessNotification(message, DateTime.Now);
        }

        public void CreateStatelessNotification(string message, DateTime timestamp)
        {           
            lock (mOneTimeNotifications)
            {
                mOneTimeNotifications.Add(new GenericStatelessNotification(message, timestamp, this));
            }
        }

        public List<INotification> GetCurrentNotifications()
        {
            List<INotification> notifications = new List<INotification>();

            lock (mRegisteredNotifications)
            {
                // IsNotificationRequired is read once per item while the lock is held, so the
                // filter reflects that moment.
                notifications.AddRange(mRegisteredNotifications.Where((sn) => { return sn.IsNotificationRequired; }));
            }

            lock (mOneTimeNotifications)
            {
                notifications.AddRange(mOneTimeNotifications);
            }

            // Negating CompareTo sorts newest first; List.Sort is not stable, so items with equal
            // timestamps have no set order.
            notifications.Sort((a, b) => { return a.Timestamp.CompareTo(b.Timestamp) * -1; });

            return notifications;
        }

        /// <summary>
        /// Reached only through GenericStatelessNotification.Acknowledge; a second acknowledge of
        /// the same item finds nothing and leaves the list unchanged.
        /// </summary>
        void RemoveStatelessNotification(IStatelessNotification notification)
        {
            lock (mOneTimeNotifications)
            {
                mOneTimeNotifications.Remove(notification);
            }
        }

        private class GenericStatelessNotification : IStatelessNotification
        {
            public GenericStatelessNotification(string message, DateTime timestamp, NotificationDatabase notificationDatabase)
            {
                mMessage = message;
                mTimestamp = timestamp;
                mNotificationDatabase = notificationDatabase;
            }

            public string Message
            {
                get { return mMessage; }
            }

            public DateTime Timestamp
            {
                get { return mTimestamp; }
            }

            public void Acknowledge()
            {
                mNotificationDatabase.RemoveStatelessNotification(this);
            }

            string mMessage;
            DateTime mTimestamp;
            NotificationDatabase mNotificationDatabase;
        }

        List<IStatefulNotification> mRegisteredNotifications = new List<IStatefulNotification>();
        List<IStatelessNotification> mOneTimeNotifications = new List<IStatelessNotification>();
    }
}
