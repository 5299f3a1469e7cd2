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
/** DemoAlarmView.cs
 * 
 * Class definition for the demo Alarm View. Displays a list of demo alarms,
 * filtered by the display mode.
 */

namespace HMI.CustomViews
{
    /// <summary>
    /// Alarm view without a live connection. It shows lists from a DemoAlarmManager, registers no
    /// listeners, and none of its ACK buttons change data.
    /// </summary>
    public class DemoAlarmView : AbstractAlarmView
    {
        class AlarmListAdapter : BaseAdapter<DemoAlarmDisplayItem>
        {
            private DemoAlarmView alarmView;

            public AlarmListAdapter(DemoAlarmView alarmView)
            {
                this.alarmView = alarmView;
            }

            public override DemoAlarmDisplayItem this[int position]
            {
                get
                {
                    return alarmView.alarmList[position];
                }
            }

            public override int Count
            {
                get
                {
                    return alarmView.alarmList.Count;
                }
            }

            public override long GetItemId(int position)
            {
                return position;
            }

            public override bool AreAllItemsEnabled()
            {
                return false;
            }

            public override bool IsEnabled(int position)
            {
                return false;
            }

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
                    // A demo ACK only plays feedback; no alarm changes.
                    button_ack.Click += (object sender, System.EventArgs e) =>
                    {
                        alarmView.hmiActivity.TriggerAudioFeedback();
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

                DemoAlarmDisplayItem alarm = this[position];

                button_ack.Tag = new Java.Lang.Integer(position);
                text_time.Text = alarm.Date;
                text_alarm.Text = alarm.Message;
                // Demo items have no in-progress state, so only IsAckable decides whether the
                // button is shown.
                if (!alarm.IsAckable)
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
                text_state.Text = alarm.StateMessage;

                Color textColor;
                // Colours come from the DsConstants values, while StateMessage uses the literal
                // numbers 1 to 4, so text and colour follow separate mappings.
                switch (alarm.AlarmState)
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
                text_time.SetTextColor(textColor);
                text_state.SetTextColor(textColor);
                text_alarm.SetTextColor(textColor);

                return convertView;
            }
        }

        /// <summary>
        /// DemoAlarmManager
        /// </summary>
        DemoAlarmManager mDemoAlarmManager = new DemoAlarmManager();

        /// <summary>
        /// The list of alarms on display.
        /// </summary>
        List<DemoAlarmDisplayItem> alarmList = new List<DemoAlarmDisplayItem>();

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

        internal HMIActivity hmiActivity;

        /// <summary>
        /// Used to index both AlarmRecords and display_modes, so it must be valid for both.
        /// </summary>
        int CurrentDisplayMode;

        /// <summary>
        /// Initializes a new instance of the <see cref="DemoAlarmView"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        public DemoAlarmView(Context context) : base(context)
        {
            hmiActivity = context as HMIActivity;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DemoAlarmView"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="attrs">The attrs.</param>
        public DemoAlarmView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            hmiActivity = context as HMIActivity;
		}

        private void UpdateDisplayedRecords()
        {
            // A null slot leaves the current list on screen; an index past the array's end is not
            // checked here.
            if (mDemoAlarmManager.AlarmRecords[CurrentDisplayMode] != null)
            {
                // The manager's list is shown as is, not copied.
                this.alarmList = mDemoAlarmManager.AlarmRecords[CurrentDisplayMode];
                // mAdapter is set only in OnFinishInflate, so this may only run after inflation.
                this.mAdapter.NotifyDataSetChanged();
            }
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
            // Unlike the live view, the count is not reset here. It is filled from the demo data
            // in UpdateDisplayedGroups.
            ackAllButton.SetOperationText(Resources.GetString(Resource.String.ack_all));
            // The click handler only plays audio feedback.
            ackAllButton.SetClickHandler(
                () =>
                {
                    hmiActivity.TriggerAudioFeedback();
                });

            // Setup the back button.
            backButton = FindViewById<AlarmBarButton>(Resource.Id.alarm_bar_back);

            // Setup the list adapter for the ListView.
            mAdapter = new AlarmListAdapter(this);
            FindViewById<ListView>(Resource.Id.list_of_alarms).Adapter = mAdapter;

            // Init the display mode dialog with the single-choice click handler.
            displayModeDialog = new AlertDialog.Builder(Context);
            displayModeDialog.SetTitle(Resource.String.dialog_display_title);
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
            // Taps only play feedback; the checkboxes are disabled and the selection is never
            // stored.
            groupSelectHandler = (object o, DialogMultiChoiceClickEventArgs e) => {
                hmiActivity.TriggerAudioFeedback();
            };

            SelectDisplayMode(DsRemoteAlarmConstants.ACTIVE_DISP_MODE);
        }

        /// <summary>
        /// Update the ACK ALL count and the group selector text from the demo data.
        /// </summary>
        void UpdateDisplayedGroups()
        {
            // The group count is passed twice, so the label always reads as all groups displayed;
            // for example, four names format as 4 and 4.
            ackAllButton.SetAlarmCount(mDemoAlarmManager.AckableCount);
            groupSpinner.SetLabelText(
                string.Format(Resources.GetString(Resource.String.alarm_groups_format), mDemoAlarmManager.GroupList.Length, mDemoAlarmManager.GroupList.Length)
            );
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
                UpdateDisplayedGroups();
                UpdateDisplayedRecords();
            }
        }

        /// <summary>
        /// Shows the group select dialog, populating the list with the group names,
        /// all checked and disabled.
        /// </summary>
        void ShowGroupSelectDialog()
        {
            bool[] isChecked = Enumerable.Repeat(true, mDemoAlarmManager.GroupList.Length).ToArray();
            groupSelectDialog.SetMultiChoiceItems(mDemoAlarmManager.GroupList, isChecked, groupSelectHandler);
            // Create is used instead of Show on the builder so the ListView can be reached before
            // the dialog appears.
            AlertDialog dialog = groupSelectDialog.Create();
            dialog.ListView.Enabled = false;
            // Rows are added after the dialog is shown, so each one is disabled as it arrives.
            // Disabling the ListView alone does not disable its children.
            dialog.ListView.ChildViewAdded += (object o, ViewGroup.ChildViewAddedEventArgs e) => {
                e.Child.Enabled = false;
            };
            dialog.Show();
        }

        /// <summary>
        /// Shows the display mode dialog, with all possible display modes,
        /// and the currently set one initially highlighted.
        /// </summary>
        void ShowDisplayModeDialog()
        {
            displayModeDialog.SetSingleChoiceItems(Resource.Array.display_modes, CurrentDisplayMode, displayDialogHandler);
            displayModeDialog.Show();
        }

        /// <summary>
        /// Changes the alarm display mode. Updates the display mode spinner with the
        /// label of the newly selected display mode and shows the matching demo records.
        /// </summary>
        /// <param name="p"></param>
        void SelectDisplayMode(int p)
        {
            CurrentDisplayMode = p;
            // Mode index 2 hides the ACK ALL button; every other mode shows it.
            ackAllButton.Visibility = p == DsRemoteAlarmConstants.LOG_DISP_MODE ? ViewStates.Gone : ViewStates.Visible;
            // p must be a valid index into display_modes, or this throws.
            viewSpinner.SetLabelText(Resources.GetStringArray(Resource.Array.display_modes)[p]);
            UpdateDisplayedRecords();
        }

        /// <summary>
        /// Start the alarm view.
        /// </summary>
        public override void Start()
        {
            Clickable = true;
        }

        /// <summary>
        /// Stop the alarm view.
        /// </summary>
        public override void Stop()
        {
            Clickable = false;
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
        /// Replaces the demo data and refreshes the records first, then the counts. Both need the
        /// views set up in OnFinishInflate.
        /// </summary>
        public void SetDemoAlarmManager(DemoAlarmManager demoAlarmManager)
        {
            mDemoAlarmManager = demoAlarmManager;
            UpdateDisplayedRecords();
            UpdateDisplayedGroups();
        }
    }
}
