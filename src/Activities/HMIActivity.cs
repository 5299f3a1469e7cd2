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
		public PanelView currPanelView;
		public bool IsSwiping;
		public bool switchingPanel;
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
		ArrayList shownGroup;
		bool settingPage;
		WaterMark freeText;
		TimerManager trialTimer;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			Global.Activity = this;
			Global.ScreenScale = 1;
			SetContentView(Resource.Layout.Main);
			pager = FindViewById<MyViewPager>(Resource.Id.screen);
			pager.PageSelected += (s, e) => OnPageSelected(e.Position);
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
			if (ProjectCacheManager.CheckCacheStatus(app) == CacheStatus.Available) {
				OpenProject(app);
				return;
			}
			bool demo = Intent.GetStringExtra("Demo") == "true";
			// The download blocks until it ends, so it runs off the UI thread.
			new Thread(() => {
				ProjectCacheManager.CacheDownloader downloader = ProjectCacheManager.GetDownloaderInstance(app);
				SyncResultStatus result = demo ? downloader.StartDemoDownload() : downloader.StartDownload();
				RunOnUiThread(() => {
					if (result == SyncResultStatus.OK) {
						OpenProject(app);
					} else {
						Toast.MakeText(this, GetString(Resource.String.failed_to_launch_project) + ": " + result, ToastLength.Long).Show();
						Finish();
					}
				});
			}) { IsBackground = true }.Start();
		}

		void OpenProject(AirPlusApplication app)
		{
			Project project = new Project(app.DeviceDirectoryName, app.ApplicationUuid, app.Version);
			Global.Project = project;
			project.NotificationDB = new NotificationDatabase();
			project.Notifier = new NotifierDialog(this) { NotificationsEnabled = true };
			project.ScanPanels();
			ViewFactory.CreateProjectViews();
			project.AddProjectListener(this);
			project.EstablishPeriodicEventVariableLinks();
			project.EstablishConditionalEventVariableLinks();
			Device.StartCommunications();
			project.StartPeriodicActions();

			panelCache = new PanelCacheManager<PanelView>();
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
			if (pv == null || pv == currPanelView)
				return;
			int groupIndex;
			ArrayList group;
			int position = Global.Project.GetPanelIndexFromGroup(pv.coreStruct.Name, out groupIndex, out group);
			if (position < 0)
				return;
			settingPage = true;
			if (group != shownGroup) {
				shownGroup = group;
				adapter = new MainPagerAdapter(group);
				pager.Adapter = adapter;
			}
			adapter.AddView(pv.nativeView, position);
			pager.CurrentItem = position;
			settingPage = false;

			PanelView old = currPanelView;
			if (old != null)
				old.BeforeHide();
			currPanelView = pv;
			Global.Project.SetCurrentPanel(pv);
			pv.BeforeShow();
			if (freeText == null)
				StartTrial();
		}

		/// <summary>
		/// The trial runs from the first panel shown: the watermark over the panels and the run
		/// countdown, which ends the activity.
		/// </summary>
		void StartTrial()
		{
			Util.PrepareFreeText(this, FindViewById<LinearLayout>(Resource.Id.freeTextLinearLayout), ref freeText, Resource.Drawable.jpm_main_background, Resource.String.trial);
			trialTimer = new TimerManager(this, TimerManager.RUN_TIME_MAX, FindViewById<Android.Widget.TextView>(Resource.Id.cooldownText), Resource.String.trial_remaining_time, TimerIndex.TIMER_2);
			trialTimer.StartTimer();
		}

		void OnPageSelected(int position)
		{
			if (settingPage || shownGroup == null)
				return;
			panelCache.SetCurrentPanel((string)shownGroup[position], pv => RunOnUiThread(() => ShowPanelView(pv)));
		}

		public void OnShowPanel(string panelName, Transition transition, EaseType easeType)
		{
			RunOnUiThread(() => {
				switchingPanel = true;
				panelCache.SetCurrentPanel(panelName, pv => RunOnUiThread(() => ShowPanelView(pv)));
			});
		}

		public void OnNotification(string notification)
		{
			Toast.MakeText(this, notification, ToastLength.Short).Show();
		}

		public void TriggerAudioFeedback()
		{
			Global.Platform.Play(this, Resource.Raw.beep);
		}

		protected override void OnDestroy()
		{
			if (Global.Project != null) {
				Global.Project.StopPeriodicActions();
				Device.StopCommunications();
			}
			if (panelCache != null)
				panelCache.StopCacheThread();
			base.OnDestroy();
		}
	}
}
