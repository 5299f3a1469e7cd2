using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using HMI.Activities;
using HMI.Communications;
/** AlarmView.cs
 * 
 * Class definition for the Android Alarm View. Displays a list of alarms,
 * filtered by either the alarm state(s) displayed, or the groups displayed.
 */

namespace HMI.CustomViews
{
    /// <summary>
    /// Live alarm list. It receives alarm lists and counts from DsRemoteAlarmGroupManager while
    /// started, and applies group and display-mode filters there.
    /// </summary>
    public class AlarmView : AbstractAlarmView, IRemoteAlarmCountListener, IRemoteAlarmUpdateListener
    {
        /// <summary>
        /// Adapter for AlarmView to display the list of alarms in a ListView.
        /// </summary>
        class AlarmListAdapter : BaseAdapter<DsRemoteAlarmDisplayItem>
        { 
            private AlarmView alarmView;

            /// <summary>
            /// Initializes a new instance of the <see cref="AlarmListAdapter"/> class.
            /// </summary>
            /// <param name="alarmView">The AlarmView that implements this adapter.</param>
            public AlarmListAdapter(AlarmView alarmView)
            {
                this.alarmView = alarmView;
            }

            /// <summary>
            /// Gets the item at the {position} in the alarm list.
            /// </summary>
            /// <value>A DsRemoteAlarmDisplayItem representing one alarm entry.</value>
            /// <param name="position">The position in the list of alarms.</param>
            public override DsRemoteAlarmDisplayItem this[int position]
            {
                get
                {
                    // The list is read through the view on every call, so the adapter sees a list
                    // swapped in by UpdateAvailable once it is notified.
                    return alarmView.alarmList[position];
                }
            }

            /// <summary>
            /// Gets the count of alarms.
            /// </summary>
            /// <value>Count of alarms.</value>
            public override int Count
            {
                get
                {
                    return alarmView.alarmList.Count;
                }
            }

            /// <summary>
            /// Gets the item identifier.
            /// </summary>
            /// <returns>The item identifier.</returns>
            /// <param name="position">Position.</param>
            public override long GetItemId(int position)
            {
                // The id is the position, so it does not follow an alarm when the list is
                // replaced.
                return position;
            }

            /// <summary>
            /// Determines whether this instance can disable.
            /// </summary>
            /// <returns><c>true</c> if this instance can disable; otherwise, <c>false</c>.</returns>
            public override bool AreAllItemsEnabled()
            {
                // Rows are never selectable as list items. Only the ACK button inside a row reacts
                // to taps.
                return false;
            }

            /// <summary>
            /// Determines whether the view at {position} is enabled.
            /// </summary>
            /// <returns><c>true</c>, if view is enabled <c>false</c> otherwise.</returns>
            /// <param name="position">Position.</param>
            public override bool IsEnabled(int position)
            {
                return false;
            }

            /// <summary>
            /// Gets the view corresponding to the {position} in the list and fills it with data.
            /// </summary>
            /// <returns>The view.</returns>
            /// <param name="position">Position.</param>
            /// <param name="convertView">Convert view.</param>
            /// <param name="parent">Parent.</param>
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                TextView text_time;
                TextView text_state;
                TextView text_alarm;
                Button button_ack;
                LinearLayout alarm_bg;

                if (convertView == null)
                {
                    convertView = alarmView.mInflater.Inflate(Resource.Layout.alarm_list_item, parent, false);

                    text_time = convertView.FindViewById<TextView>(Resource.Id.alarm_timestamp);
                    convertView.SetTag(Resource.Id.alarm_timestamp, text_time);

                    text_state = convertView.FindViewById<TextView>(Resource.Id.alarm_state);
                    convertView.SetTag(Resource.Id.alarm_state, text_state);

                    text_alarm = convertView.FindViewById<TextView>(Resource.Id.alarm_message);
                    convertView.SetTag(Resource.Id.alarm_message, text_alarm);

                    button_ack = convertView.FindViewById<Button>(Resource.Id.button_ack);
                    // The handler is attached once per inflated row, not on every bind. Rows are
                    // recycled for other positions, so the handler reads the position from the
                    // button's Tag when clicked instead of capturing it here.
                    button_ack.Click += (object sender, System.EventArgs e) =>
                    {
                        alarmView.hmiActivity.TriggerAudioFeedback();
                        // View.Tag holds a Java object, so the position is boxed as a
                        // Java.Lang.Integer and unboxed here.
                        int pos = ((sender as Button).Tag as Java.Lang.Integer).IntValue();
                        this[pos].AckAlarm();
                    };
                    convertView.SetTag(Resource.Id.button_ack, button_ack);

                    alarm_bg = convertView.FindViewById<LinearLayout>(Resource.Id.list_item_background);
                    convertView.SetTag(Resource.Id.list_item_background, alarm_bg);
                }
                else
                {
                    text_time = (TextView)convertView.GetTag(Resource.Id.alarm_timestamp);
                    text_state = (TextView)convertView.GetTag(Resource.Id.alarm_state);
                    text_alarm = (TextView)convertView.GetTag(Resource.Id.alarm_message);
                    button_ack = (Button)convertView.GetTag(Resource.Id.button_ack);
                    alarm_bg = (LinearLayout)convertView.GetTag(Resource.Id.list_item_background);
                }

                DsRemoteAlarmDisplayItem alarm = this[position];

                // The Tag is set on every bind, even when the button is hidden, so a recycled row
                // never acknowledges the alarm it showed before.
                button_ack.Tag = new Java.Lang.Integer(position);
                text_time.Text = alarm.Date;
                text_alarm.Text = alarm.Message;
                // The ACK button is hidden while this alarm or a view-wide operation is in
                // progress, or when the alarm cannot be acknowledged. When hidden, the state text
                // may use 40% of the row width. Otherwise the state text and the button get 20%
                // each; for example, a 1000 px parent gives 400 px, or 200 px and 200 px.
                if (alarm.OperationInProgress || globalOperationInProgress || !alarm.IsAckable)
                {
                    button_ack.Visibility = ViewStates.Gone;
                    text_state.SetMaxWidth((int)(parent.Width * 0.4));
                }
                else
                {
                    button_ack.Visibility = ViewStates.Visible;
                    button_ack.SetMaxWidth((int)(parent.Width * 0.2));
                    text_state.SetMaxWidth((int)(parent.Width * 0.2));
                }
                text_state.Text = alarm.State;

                Color textColor;
                // The background drawable level selects the row's look: 1 for active, 2 for
                // acknowledged, 3 for every other state. The text colour is chosen to go with it.
                switch (alarm.Entry.State)
                {
                    case DsRemoteAlarmConstants.ALRM:
                        alarm_bg.Background.SetLevel(1);
                        textColor = Color.White;
                        break;
                    case DsRemoteAlarmConstants.ACK:
                        alarm_bg.Background.SetLevel(2);
                        textColor = new Color(42, 30, 8);
                        break;
                    default:
                        alarm_bg.Background.SetLevel(3);
                        textColor = Color.Black;
                        break;
                }
                // All three colours are set on every bind because a recycled row keeps the colours
                // of the alarm it showed before.
                text_time.SetTextColor(textColor);
                text_state.SetTextColor(textColor);
                text_alarm.SetTextColor(textColor);

                return convertView;
            }
        }

        /// <summary>
        /// The list of alarms on display.
        /// </summary>
        List<DsRemoteAlarmDisplayItem> alarmList = new List<DsRemoteAlarmDisplayItem>();
        /// <summary>
        /// Reference to the list of alarm groups.
        /// </summary>
		List<DsRemoteAlarmGroup> groupList;   

        LayoutInflater mInflater;
        
        AlarmSpinner viewSpinner;
        AlarmSpinner groupSpinner;
        AlarmButton ackAllButton;
        AlarmBarButton backButton;

        AlertDialog.Builder displayModeDialog;
        EventHandler<DialogClickEventArgs> displayDialogHandler;

        AlertDialog.Builder groupSelectDialog;
        EventHandler<DialogMultiChoiceClickEventArgs> groupSelectHandler;

        AlarmListAdapter mAdapter;

		/// <summary>
		/// The field is static, so it is shared by every AlarmView instance. Here it is only read.
		/// </summary>
		static bool globalOperationInProgress;

        internal HMIActivity hmiActivity;

        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmView"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        public AlarmView(Context context) : base (context) {
            // The context must be an HMIActivity. Otherwise hmiActivity is null and every
            // audio-feedback call in the handlers throws.
            hmiActivity = context as HMIActivity;
        } 

        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmView"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="attrs">The attrs.</param>
        public AlarmView(Context context, IAttributeSet attrs) : base(context, attrs) {
            hmiActivity = context as HMIActivity;
		}

        /// <summary>
        /// Initializes internal references to UI elements, sets UI control parameters, and initializes dialogs.
        /// </summary>
        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();
            Context.GetSystemService(Context.LayoutInflaterService);
            mInflater = (LayoutInflater)Context.GetSystemService(Context.LayoutInflaterService);

            // Setup the view spinner, to select the current display mode.
            viewSpinner = FindViewById<AlarmSpinner>(Resource.Id.alarmview_viewselect);
			// The click handler plays audio feedback and displays the display mode select dialog.
            viewSpinner.SetClickHandler(
                () => {
                    hmiActivity.TriggerAudioFeedback();
                    ShowDisplayModeDialog();
            });

            // Setup the group select spinner, to allow selection of alarm groups to display.
            groupSpinner = FindViewById<AlarmSpinner>(Resource.Id.alarmview_groupselect);
			// The click handler plays audio feedback and displays the group select dialog.
            groupSpinner.SetClickHandler(
                () =>
                {
                    hmiActivity.TriggerAudioFeedback();
                    ShowGroupSelectDialog();
                });

            // Setup the ACK ALL button.
            ackAllButton = FindViewById<AlarmButton>(Resource.Id.alarmview_ack_all);
            ackAllButton.SetOperationText(Resources.GetString(Resource.String.ack_all));
            ackAllButton.SetAlarmCount(0);
			// The click handler ACKs all alarms on every enabled group.
            ackAllButton.SetClickHandler(
                () =>
                {
                    hmiActivity.TriggerAudioFeedback();
                    // Only enabled groups are acknowledged, which matches the count shown on the
                    // button; UpdateDisplayedGroups sums AckCount over the same enabled groups.
                    foreach (var group in groupList)
                    {
                        if (group.Enabled)
                        {
                            group.AckAllAlarms();
                        }
                    }
                });

            // Setup the back button.
            backButton = FindViewById<AlarmBarButton>(Resource.Id.alarm_bar_back);

            // Fetch the volatile group list and setup the list adapter for the ListView.
            groupList = DsRemoteAlarmGroupManager.GetGroupList();
            mAdapter = new AlarmListAdapter(this);
            ListView listView = FindViewById<ListView>(Resource.Id.list_of_alarms);
            listView.Adapter = mAdapter;
            // The list scrolls to the bottom whenever its data changes.
            listView.TranscriptMode = Android.Widget.TranscriptMode.AlwaysScroll;

            // Init the display mode dialog with the single-choice click handler.
            displayModeDialog = new AlertDialog.Builder(Context);
            displayModeDialog.SetTitle(Resource.String.dialog_display_title);
            // e.Which is the chosen index into the display_modes array. The dialog is dismissed
            // before the mode is applied.
            displayDialogHandler = (object o, DialogClickEventArgs e) => {
                hmiActivity.TriggerAudioFeedback();
                (o as IDialogInterface).Dismiss();
                SelectDisplayMode(e.Which);
            };

            // Init the group select dialog with the multi-choice click handler.
            groupSelectDialog = new AlertDialog.Builder(Context);
            groupSelectDialog.SetTitle(Resource.String.dialog_groups_title);
            groupSelectDialog.SetPositiveButton(Resource.String.dialog_groups_okay, (object o, DialogClickEventArgs e) => { 
                hmiActivity.TriggerAudioFeedback();
                (o as IDialogInterface).Dismiss(); 
            });
            // e.Which indexes groupList in the same order as the choices built in
            // ShowGroupSelectDialog. Each tap applies at once; the OK button only dismisses the
            // dialog.
            groupSelectHandler = (object o, DialogMultiChoiceClickEventArgs e) => {
                hmiActivity.TriggerAudioFeedback();
                groupList[e.Which].Enabled = e.IsChecked;
                UpdateDisplayedGroups();
             };
            
            // Every inflate resets the view to mode 0. ackAllButton and viewSpinner must already
            // be set, because SelectDisplayMode uses them.
            SelectDisplayMode(DsRemoteAlarmConstants.ACTIVE_DISP_MODE);
        }

        /// <summary>
        /// Count the number of displayed alarm groups to update the group selector text.
        /// Called when the alarm groups are changed.
        /// </summary>
        void UpdateDisplayedGroups()
        {
            // Example: five groups, with three enabled holding 2, 0 and 4 ackable alarms. The
            // button shows 6, and the label is formatted with 3 and 5.
            int groupCount = 0;
            int ackCount = 0;
            foreach (var group in groupList)
            {
                if (group.Enabled)
                {
                    groupCount++;
                    ackCount += group.AckCount;
                }
            }
            ackAllButton.SetAlarmCount(ackCount);
            groupSpinner.SetLabelText(
                string.Format(Resources.GetString(Resource.String.alarm_groups_format), groupCount, groupList.Count)
            );
            // Asks the manager to rebuild the displayed list; the result arrives through
            // UpdateAvailable.
            DsRemoteAlarmGroupManager.UpdateDisplayList();
        }

        /// <summary>
        /// Called when visibility changes. If the view becomes visible, update the UI to reflect current values.
        /// </summary>
        /// <param name="changedView"></param>
        /// <param name="visibility"></param>
        protected override void OnVisibilityChanged(View changedView, ViewStates visibility)
        {
            base.OnVisibilityChanged(changedView, visibility);
            if (visibility == ViewStates.Visible)
            {
                // Recomputes the counts and label whenever the view becomes visible again.
                UpdateDisplayedGroups();
            }
        }

        /// <summary>
        /// Shows the group select dialog, populating the list with the group names and
        /// checking the ones that are displayed.
        /// </summary>
        void ShowGroupSelectDialog()
        {
            // The checkboxes reflect each group's Enabled value at the moment the dialog opens.
            // The builder is reused, so its items are replaced on every call.
            string[] groupChoices = new string[groupList.Count];
            bool[] isChecked = new bool[groupList.Count];
            for (int i = 0; i < groupList.Count; i++)
            {
                groupChoices[i] = groupList[i].GroupLabel;
                isChecked[i] = groupList[i].Enabled;
            }
            groupSelectDialog.SetMultiChoiceItems(groupChoices, isChecked, groupSelectHandler);
            groupSelectDialog.Show();
        }

        /// <summary>
        /// Shows the display mode dialog, with all possible display modes,
        /// and the currently set one initially highlighted.
        /// </summary>
        void ShowDisplayModeDialog()
        {
            // The manager's current mode is the initially checked index, so it must be a valid
            // index into display_modes.
            displayModeDialog.SetSingleChoiceItems(Resource.Array.display_modes, DsRemoteAlarmGroupManager.CurrentDisplayMode, displayDialogHandler);
            displayModeDialog.Show();
        }

		/// <summary>
        /// Changes the alarm display mode. Updates the display mode spinner with the
        /// label of the newly selected display mode. Also changes the display mode in the
        /// #DsRemoteAlarmGroup and updates the display list accordingly.
        /// </summary>
        /// <param name="p"></param>
        void SelectDisplayMode(int p)
        {
            DsRemoteAlarmGroupManager.CurrentDisplayMode = p;
            // Mode index 2 hides the ACK ALL button; every other mode shows it.
            ackAllButton.Visibility = p == DsRemoteAlarmConstants.LOG_DISP_MODE ? ViewStates.Gone : ViewStates.Visible;
            // p must be a valid index into display_modes, or this throws.
            viewSpinner.SetLabelText(Resources.GetStringArray(Resource.Array.display_modes)[p]);
            DsRemoteAlarmGroupManager.UpdateDisplayList();

        }

        /// <summary>
        /// Send a Notification.
        /// </summary>
        public void NotificationSend()
        {
            Android.App.Notification.Builder builder = new Android.App.Notification.Builder(Context)
                .SetContentTitle("Sample Notification")
                .SetContentText("Hello World! This is my first notification!")
                .SetSmallIcon(Resource.Drawable.jpm_main_background);
            builder.SetDefaults(NotificationDefaults.Sound | NotificationDefaults.Vibrate);

            Android.App.Notification notification = builder.Build();

            var manager = Context.GetSystemService(Context.NotificationService) as NotificationManager;
            // The id is always 0, so each call replaces the previous notification instead of
            // adding another.
            manager.Notify(0, notification);
        }

        /// <summary>
        /// Start the alarm view by setting the requisite listeners.
        /// </summary>
        public override void Start()
        {
            Clickable = true;
            // The listeners are registered before the counts are recomputed, so later changes also
            // reach this view.
            DsRemoteAlarmGroupManager.RegisterListener(this);
            DsRemoteAlarmGroupManager.RegisterCountListener(this);
			UpdateDisplayedGroups();
        }

        /// <summary>
        /// Stop the alarm view and remove the DataSource listeners.
        /// </summary>
        public override void Stop()
        {
            Clickable = false;
            // After Stop the list keeps its last contents but receives no more updates.
            DsRemoteAlarmGroupManager.UnregisterListener(this);
            DsRemoteAlarmGroupManager.UnregisterCountListener(this);
        }

        /// <summary>
        /// Set the action that is to occur when the "BACK" button is clicked.
        /// </summary>
        /// <param name="action">The action to execute when clicked.</param>
        public override void SetBackButtonAction(System.Action action)
        {
            backButton.SetClickHandler(action);
        }

        /// <summary>
        /// Listener response to a list of Alarm updates. Updates the underlying list of alarms,
        /// then notifies the Adapter of a change.
        /// </summary>
        /// <param name="alarms">The list of alarms to display.</param>
        public void UpdateAvailable(List<DsRemoteAlarmDisplayItem> alarms)
        {
			// Both swapping the list and notifying the adapter happen on the UI thread. This way
			// the ListView never sees the count change without a matching notification.
			hmiActivity.RunOnUiThread(() =>
			   {
				   // The caller's list is stored as is, not copied.
				   this.alarmList = alarms;
				   this.mAdapter.NotifyDataSetChanged();
			   });
        }

        /// <summary>
        /// Return the alarm count type for use by the <see cref="IRemoteAlarmCountListener"/> interface.
        /// </summary>
        /// <returns>The count type.</returns>
        public AlarmCountType GetCountType()
        {
            // This view only requests the ACKABLE_ENABLED count, which feeds the ACK ALL button.
            return AlarmCountType.ACKABLE_ENABLED;
        }

        /// <summary>
        /// Response to an Alarm Count update, used in <see cref="IRemoteAlarmCountListener"/>.
        /// </summary>
        /// <param name="type">The <see cref="AlarmCountType"/> representing the count results.</param>
        /// <param name="count">The number of alarms matching type.</param>
        public void NotifyAlarmCountUpdate(AlarmCountType type, int count)
        {
            // Post moves the update to the UI thread. type is not checked, since only one count
            // type is requested.
            Post(() =>
            {
                ackAllButton.SetAlarmCount(count);
            });
        }
    }
}
