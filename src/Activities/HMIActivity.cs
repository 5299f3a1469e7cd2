/*
 * Reads the project's identity from the Intent extras and opens it at once when the cache has it;
 * otherwise it downloads it on a background thread, then opens it on the UI thread, or finishes
 * with a toast on failure. Opening builds the Project, links its variables, starts communications
 * and asks a PanelCacheManager for the first panel. Every panel the cache delivers reaches
 * ShowPanelView on the UI thread, which swaps the pager's adapter when the panel lies in another
 * group. Swipes and the project's OnShowPanel requests take the same cache path, except the alarm
 * panel name, which shows an overlay instead.
 */
using System;
using System.Collections;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using HMI.CommonAndroid.Views;
using HMI.Core;
using HMI.Devices;
using HMI.Notification;
using HMI.Projects;
using HMI.Utils;
using HMI.Views;

namespace HMI.Activities
{
	/// <summary>
	/// Opens the project named by the Intent's extras (downloading it into the cache first when
	/// needed) and shows its panels, a pager per panel group.
	/// </summary>
	[Activity(Label = "HMI", MainLauncher = true)]
	public class HMIActivity : Activity, IProjectListener
	{
		/// <summary>
		/// The panel last made current by ShowPanelView; the edit dialog's dismiss handler unlocks
		/// gestures on it, so it must be set before dialog 1 closes.
		/// </summary>
		public PanelView currPanelView;
		public bool IsSwiping;
		/// <summary>
		/// True from an OnShowPanel request until ShowPanelView runs for any delivered panel, even
		/// one it then ignores.
		/// </summary>
		public bool switchingPanel;
		/// <summary>
		/// Set in OnPrepareDialog and cleared by the dialog's DismissEvent.
		/// </summary>
		public bool IsEditDialogShowing;

		// Set by EditValueWithKeyboardAction before it shows dialog 1.
		public string EditVariableTitle;
		public int DecimalDigits;
		public bool EnableDigitGrouping;
		public CoreValue ValueToEdit;
		public KeyboardType KeyboardType;

		PanelCacheManager<PanelView> panelCache;
		MyViewPager pager;
		MainPagerAdapter adapter;
		/// <summary>
		/// The group list the current adapter pages; OnPageSelected turns a page position into a
		/// panel name through it, and ShowPanelView compares it by reference to decide whether the
		/// adapter must be replaced.
		/// </summary>
		ArrayList shownGroup;
		/// <summary>
		/// True while ShowPanelView moves the pager itself, so the PageSelected that this raises
		/// does not ask the cache for the same panel again.
		/// </summary>
		bool settingPage;
		WaterMark freeText;
		TimerManager trialTimer;
		CustomViews.AbstractAlarmView alarmView;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			Global.Activity = this;
			Global.ScreenScale = 1;
			SetContentView(Resource.Layout.Main);
			pager = FindViewById<MyViewPager>(Resource.Id.screen);
			pager.PageSelected += (s, e) => OnPageSelected(e.Position);
			// True only while the user drags; settling and idle both clear it.
			pager.PageScrollStateChanged += (s, e) => IsSwiping = e.State == ViewPager.ScrollStateDragging;

			AirPlusApplication app = new AirPlusApplication {
				HostString = Intent.GetStringExtra("HostString"),
				HttpPort = int.Parse(Intent.GetStringExtra("HttpPort") ?? "80"),
				ProjectZip = Intent.GetStringExtra("ProjectZip"),
				DeviceUuid = Guid.Parse(Intent.GetStringExtra("DeviceUuid") ?? Guid.Empty.ToString()),
				ApplicationUuid = Intent.GetStringExtra("ApplicationUuid"),
				DeviceDirectoryName = Intent.GetStringExtra("DeviceDirectoryName"),
				Version = Intent.GetStringExtra("Version"),
				Timestamp = long.Parse(Intent.GetStringExtra("Timestamp") ?? "0"),
			};
			// A cached project opens on the UI thread with no download.
			if (ProjectCacheManager.CheckCacheStatus(app) == CacheStatus.Available) {
				OpenProject(app);
				return;
			}
			// Only the exact text "true" selects the demo download.
			bool demo = Intent.GetStringExtra("Demo") == "true";
			// The download blocks until it ends, so it runs off the UI thread.
			new Thread(() => {
				ProjectCacheManager.CacheDownloader downloader = ProjectCacheManager.GetDownloaderInstance(app);
				SyncResultStatus result = demo ? downloader.StartDemoDownload() : downloader.StartDownload();
				// Both outcomes touch views or the activity, so the result is handed back to the
				// UI thread.
				RunOnUiThread(() => {
					if (result == SyncResultStatus.OK) {
						OpenProject(app);
					} else {
						Toast.MakeText(this, GetString(Resource.String.failed_to_launch_project) + ": " + result, ToastLength.Long).Show();
						// Without a project there is nothing to show, so the activity ends.
						Finish();
					}
				});
			}) { IsBackground = true }.Start();
		}

		void OpenProject(AirPlusApplication app)
		{
			StartTrial();
			Project project = new Project(app.DeviceDirectoryName, app.ApplicationUuid, app.Version);
			// Set before the views are built, because ShowPanelView and EditedVariable's callers
			// read Global.Project.
			Global.Project = project;
			project.NotificationDB = new NotificationDatabase();
			project.Notifier = new NotifierDialog(this) { NotificationsEnabled = true };
			project.ScanPanels();
			ViewFactory.CreateProjectViews();
			project.AddProjectListener(this);
			project.EstablishPeriodicEventVariableLinks();
			project.ActionTriggerManager.EstablishVariableLinks();
			project.AnimationManager.EstablishVariableLinks();
			project.EstablishConditionalEventVariableLinks();
			Device.StartCommunications();
			project.StartPeriodicActions();

			panelCache = new PanelCacheManager<PanelView>();
			// The callback is wrapped in RunOnUiThread so ShowPanelView changes the pager on the
			// UI thread, whatever thread the cache calls from.
			panelCache.SetInitialPanel(project.FirstPanel, false, pv => RunOnUiThread(() => ShowPanelView(pv)));
			if (!string.IsNullOrEmpty(Intent.GetStringExtra("UrlDataPath")))
				project.ParseURLDataPath(Intent.GetStringExtra("UrlDataPath"));
		}

		/// <summary>
		/// Puts the panel's group in the pager, the panel at its place, and makes it current.
		/// </summary>
		void ShowPanelView(PanelView pv)
		{
			switchingPanel = false;
			// A null panel or the current panel changes nothing, but switchingPanel is already
			// cleared.
			if (pv == null || pv == currPanelView)
				return;
			int groupIndex;
			ArrayList group;
			// position is the panel's index within its group; a negative value means the panel is
			// in no group, so it is not shown.
			int position = Global.Project.GetPanelIndexFromGroup(pv.coreStruct.Name, out groupIndex, out group);
			if (position < 0)
				return;
			settingPage = true;
			if (group != shownGroup) {
				shownGroup = group;
				adapter = new MainPagerAdapter(group);
				pager.Adapter = adapter;
			}
			// The adapter receives the panel's native view at its own position in the group.
			adapter.AddView(pv.nativeView, position);
			pager.CurrentItem = position;
			settingPage = false;

			// The old panel gets BeforeHide before the new one gets BeforeShow and becomes the
			// project's current panel.
			PanelView old = currPanelView;
			if (old != null)
				old.BeforeHide();
			currPanelView = pv;
			Global.Project.SetCurrentPanel(pv);
			pv.BeforeShow();
		}

		/// <summary>
		/// The trial runs from the project's opening, whatever shows first: the watermark over the
		/// panels and the run countdown, which ends the activity.
		/// </summary>
		void StartTrial()
		{
			Util.PrepareFreeText(this, FindViewById<LinearLayout>(Resource.Id.freeTextLinearLayout), ref freeText, Resource.Drawable.jpm_main_background, Resource.String.trial, -30);
			trialTimer = new TimerManager(this, TimerManager.RUN_TIME_MAX, FindViewById<Android.Widget.TextView>(Resource.Id.cooldownText), Resource.String.trial_remaining_time, TimerIndex.TIMER_2);
			trialTimer.StartTimer();
		}

		void OnPageSelected(int position)
		{
			if (settingPage || shownGroup == null)
				return;
			// The cache's answer comes back through ShowPanelView, which finds the same group and
			// keeps the adapter.
			panelCache.SetCurrentPanel((string)shownGroup[position], pv => RunOnUiThread(() => ShowPanelView(pv)));
		}

		public void OnShowPanel(string panelName, Transition transition, EaseType easeType)
		{
			// The listener may be called off the UI thread, so all of the handling is posted to
			// it.
			RunOnUiThread(() => {
				if (panelName == Project.ALARM_PANEL_NAME) {
					ShowAlarmView();
					return;
				}
				// Any other panel first closes the alarm overlay, then goes through the cache like
				// a swipe.
				HideAlarmView();
				switchingPanel = true;
				panelCache.SetCurrentPanel(panelName, pv => RunOnUiThread(() => ShowPanelView(pv)));
			});
		}

		/// <summary>
		/// The alarm screen (the demo one when the project has demo alarms) shows above the pager;
		/// its Back button and the Back key return to the panel under it.
		/// </summary>
		void ShowAlarmView()
		{
			// Created once, on first use, and kept hidden between showings.
			if (alarmView == null) {
				Communications.DemoAlarmManager demo = Global.Project.DemoAlarms;
				alarmView = (CustomViews.AbstractAlarmView)LayoutInflater.From(this).Inflate(demo != null ? Resource.Layout.demo_alarm_viewer : Resource.Layout.alarm_viewer, null);
				if (demo != null)
					((CustomViews.DemoAlarmView)alarmView).SetDemoAlarmManager(demo);
				alarmView.SetBackButtonAction(HideAlarmView);
				alarmView.Visibility = ViewStates.Gone;
				// Index 1 in the FrameLayout puts it above the first child, which is drawn first.
				FindViewById<FrameLayout>(Resource.Id.rootLayout).AddView(alarmView, 1);
			}
			// Already visible: Start is not run twice.
			if (alarmView.Visibility == ViewStates.Visible)
				return;
			alarmView.Visibility = ViewStates.Visible;
			alarmView.Start();
		}

		void HideAlarmView()
		{
			if (alarmView == null || alarmView.Visibility != ViewStates.Visible)
				return;
			alarmView.Stop();
			alarmView.Visibility = ViewStates.Gone;
		}

		public override void OnBackPressed()
		{
			if (alarmView != null && alarmView.Visibility == ViewStates.Visible)
				HideAlarmView();
			else
				base.OnBackPressed();
		}

		public void OnNotification(string notification)
		{
			Toast.MakeText(this, notification, ToastLength.Short).Show();
		}

		/// <summary>
		/// Dialog 1 is the value editor that EditValueWithKeyboardAction opens for ValueToEdit.
		/// </summary>
		protected override Dialog OnCreateDialog(int id)
		{
			if (id != 1)
				return base.OnCreateDialog(id);
			AlertDialog dialog = new AlertDialog.Builder(this)
				.SetView(LayoutInflater.From(this).Inflate(Resource.Layout.alert_dialog_edit_value, null)).Create();
			dialog.SetButton(GetString(Resource.String.ok), (s, e) => {
				// Dismissed before checking, so invalid text shows a toast and the edit is dropped
				// rather than kept open.
				dialog.Dismiss();
				string text = dialog.FindViewById<EditText>(Resource.Id.editValueEditText).Text;
				Variables.Variable variable = EditedVariable();
				// An integer holds the shown value scaled by DecimalDigits, as Util.FormatNumber shows
				// it; DeFormatNumber takes it back.
				bool scaled = variable != null && variable.IsInteger();
				if (scaled)
					text = Util.DeFormatNumber(text, DecimalDigits);
				// The check runs on the de-formatted text, with the variable's own type and
				// limits; a value with no variable behind it is not checked.
				if (variable != null && !variable.CanParse(text, DecimalDigits)) {
					Toast.MakeText(this, GetString(Resource.String.invalid_value), ToastLength.Short).Show();
					return;
				}
				if (scaled)
					ValueToEdit.SetDoubleValue(double.Parse(text));
				else
					ValueToEdit.SetStringValue(variable != null ? variable.GetInvariantString(text) : text);
			});
			dialog.SetButton2(GetString(Resource.String.cancel), (s, e) => dialog.Dismiss());
			// Raised by OK, Cancel and any other dismissal.
			dialog.DismissEvent += (s, e) => {
				IsEditDialogShowing = false;
				currPanelView.nativeView.mIsGestureLocked = false;
			};
			return dialog;
		}

		protected override void OnPrepareDialog(int id, Dialog dialog)
		{
			if (id != 1)
				return;
			// Runs on every ShowDialog, unlike OnCreateDialog, so the fields set before each
			// showing take effect.
			IsEditDialogShowing = true;
			dialog.SetTitle(string.IsNullOrEmpty(EditVariableTitle) ? GetString(Resource.String.edit_value) : EditVariableTitle);
			// String and Boolean keyboards show the raw value; every other keyboard type shows it
			// formatted as a number.
			bool number = KeyboardType != KeyboardType.String && KeyboardType != KeyboardType.Boolean;
			dialog.FindViewById<EditText>(Resource.Id.editValueEditText).Text = number
				? Util.FormatNumber(ValueToEdit.ValueAsDouble(), DecimalDigits, EnableDigitGrouping, Util.GetDataType(ValueToEdit)) : ValueToEdit.ValueAsString();
			Variables.Variable variable = EditedVariable();
			// The limit labels stay empty when there is no variable or no limit.
			dialog.FindViewById<Android.Widget.TextView>(Resource.Id.editValueMinText).Text = variable != null && variable.MinValue != null ? "Min: " + variable.MinValue.ValueAsString() : "";
			dialog.FindViewById<Android.Widget.TextView>(Resource.Id.editValueMaxText).Text = variable != null && variable.MaxValue != null ? "Max: " + variable.MaxValue.ValueAsString() : "";
		}

		/// <summary>The variable behind the edited value, whose type and limits check the typed text.</summary>
		Variables.Variable EditedVariable()
		{
			// A value that is not a reference, or refers to something other than a Variable, gives
			// null.
			CoreValueRef reference = ValueToEdit as CoreValueRef;
			return reference == null ? null : reference.ReferencedObject as Variables.Variable;
		}

		public void TriggerAudioFeedback()
		{
			Global.Platform.Play(this, Resource.Raw.beep);
		}

		protected override void OnDestroy()
		{
			HideAlarmView();
			// The project's periodic actions and communications are stopped only when
			// Global.Project is set.
			if (Global.Project != null) {
				Global.Project.StopPeriodicActions();
				Device.StopCommunications();
			}
			// panelCache stays null when no project was opened, for instance after a failed
			// download.
			if (panelCache != null)
				panelCache.StopCacheThread();
			base.OnDestroy();
		}
	}
}
