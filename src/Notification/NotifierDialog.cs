/*
 * Shows the current notifications in an Android alert dialog with a list and one acknowledge
 * button. HandleCurrentNotifications is the entry point. When notifications are enabled, it gives
 * a non-empty list to the nested adapter and shows the dialog, or hides the dialog on a null or
 * empty list. The button or Back calls Acknowledge on every listed item. All view work is posted
 * to the activity's UI thread, and the adapter's list is only replaced there.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using HMI.Utils;
using System.Collections.Generic;

namespace HMI.Notification
{
    public class NotifierDialog : INotifier
    {
        /// <summary>
        /// Starts false, so nothing is shown until it is set true. Turning it off hides an open
        /// dialog; turning it on shows nothing by itself until the next HandleCurrentNotifications
        /// call.
        /// </summary>
        public bool NotificationsEnabled
        {
            get { return mNotificationsEnabled; }
            set
            {
                mNotificationsEnabled = value;

                if (!mNotificationsEnabled)
                {
                    mActivity.RunOnUiThread(() =>
                    {
                        if (mDialog.IsShowing)
                        {
                            mDialog.Dismiss();
                        }
                    });
                }
            }
        }

        public NotifierDialog(Activity activity)
        {
            mActivity = activity;

            mInflater = (LayoutInflater)activity.GetSystemService(Context.LayoutInflaterService);
            View convertView = mInflater.Inflate(Resource.Layout.NotificationDialog, null);
            ListView notificationListView = convertView.FindViewById<ListView>(Resource.Id.mNotificationListView);
            mAdapter = new NotificationAdapter(this);
            notificationListView.Adapter = mAdapter;

            mDialog = new AlertDialog.Builder(mActivity).Create();
            mDialog.SetTitle(Global.Context.GetString(Resource.String.alerts));
            mDialog.SetView(convertView);
            mDialog.SetButton(Global.Context.GetString(Resource.String.acknowledge), (s, e) =>
            {
                // For stateless items from NotificationDatabase, Acknowledge removes them there,
                // so a later GetCurrentNotifications omits them; the adapter's own list is not
                // changed.
                mAdapter.AcknowledgeAllNotifications();
                mDialog.Dismiss();
            });

            // Back acknowledges everything, the same as the button. The key is passed on (Handled
            // starts true), so Back still closes the dialog.
            mDialog.KeyPress += (s, e) =>
            {
                if (e.KeyCode == Keycode.Back)
                {
                    mAdapter.AcknowledgeAllNotifications();
                }
                e.Handled = false;
            };
            // Touching outside does not close the dialog, so it closes only through the button,
            // Back or a dismiss from code.
            mDialog.SetCanceledOnTouchOutside(false);
        }

        public void HandleCurrentNotifications(List<INotification> notifications)
        {
            // While disabled, the list is dropped rather than kept, so re-enabling needs a new
            // call with the list.
            if (mNotificationsEnabled)
            {
                mActivity.RunOnUiThread(() =>
                {
                    if (notifications == null || notifications.Count == 0)
                    {
                        if (mDialog.IsShowing)
                        {
                            mDialog.Dismiss();
                        }                        
                    }
                    else
                    {
                        // This already runs on the UI thread, so the adapter's own RunOnUiThread
                        // runs at once and the list is in place before Show.
                        mAdapter.UpdateNotifications(notifications);
                        if (!mDialog.IsShowing)
                        {                            
                            mDialog.Show();                            
                        }
                    }
                });
            }
        }

        private class NotificationAdapter : BaseAdapter<INotification>
        {
            public NotificationAdapter(NotifierDialog dialog)
            {
                mDialog = dialog;
            }

            /// <summary>
            /// Keeps the given list object itself, not a copy, and tells the ListView to redraw.
            /// </summary>
            public void UpdateNotifications(List<INotification> notifications)
            {
                mDialog.mActivity.RunOnUiThread(() =>
                {
                    lock (mMutex)
                    {
                        mNotifications = notifications;
                    }
                    NotifyDataSetChanged();
                });
            }

            /// <summary>
            /// Holding mMutex keeps UpdateNotifications from swapping the list mid-loop; each
            /// Acknowledge call runs under this lock.
            /// </summary>
            public void AcknowledgeAllNotifications()
            {
                lock (mMutex)
                {
                    foreach (INotification notification in mNotifications)
                    {
                        notification.Acknowledge();
                    }
                }
            }

            /// <summary>
            /// Read without the lock; the ListView calls the indexer, Count and GetView on the UI
            /// thread, where the list is also replaced.
            /// </summary>
            public override INotification this[int position]
            {
                get { return mNotifications[position]; }
            }

            public override int Count
            {
                get { return mNotifications.Count; }
            }

            /// <summary>
            /// The position serves as the id, so ids do not follow an item across list updates.
            /// </summary>
            public override long GetItemId(int position)
            {
                return position;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                TextView timestampTextView, messageTextView;
                // A new row stores its two TextViews as tags keyed by their view ids, and a
                // recycled row reads them back instead of searching again.
                if (convertView == null)
                {
                    convertView = mDialog.mInflater.Inflate(Resource.Layout.NotificationListItem, parent, false);
                    timestampTextView = convertView.FindViewById<TextView>(Resource.Id.mTimestampTextView);
                    convertView.SetTag(Resource.Id.mTimestampTextView, timestampTextView);
                    messageTextView = convertView.FindViewById<TextView>(Resource.Id.mMessageTextView);
                    convertView.SetTag(Resource.Id.mMessageTextView, messageTextView);
                }
                else
                {
                    timestampTextView = (TextView)convertView.GetTag(Resource.Id.mTimestampTextView);
                    messageTextView = (TextView)convertView.GetTag(Resource.Id.mMessageTextView);
                }

                INotification notification = this[position];
                // Uses DateTime.ToString, so the current culture sets the format.
                timestampTextView.Text = notification.Timestamp.ToString();
                messageTextView.Text = notification.Message;

                return convertView;
            }

            List<INotification> mNotifications = new List<INotification>();
            NotifierDialog mDialog;
            readonly object mMutex = new object();
        }

        Activity mActivity;
        LayoutInflater mInflater;
        AlertDialog mDialog;
        NotificationAdapter mAdapter;

        bool mNotificationsEnabled;
    }
}
