/*
 * Exercises the trial countdown end to end by opening a test project through TestApp. The tests
 * then read the countdown text view, a screenshot, the activity's finishing state and result, and
 * the remaining time that TimerManager writes to shared preferences. Start keeps the manager it
 * builds in the timer field so a test can restart it or inspect it afterwards, and Stored reads
 * the persisted remaining seconds. The tests touch static state, so the Global collection keeps
 * them apart from parallel runs. One test shrinks RUN_TIME_MAX and restores it in finally, and
 * Dispose quits any opened screen.
 */
using System;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Text.RegularExpressions;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Device;
using HMI.Utils;
using Xunit;

namespace HMI.Tests
{
	/// <summary>
	/// The trial: the rotated watermark and run countdown over the panels, the countdown ending
	/// the activity, and the cool-down countdown (TimerManager, with short counts).
	/// </summary>
	[Collection("Global")]
	public class TrialTests : IDisposable
	{
		/// <summary>
		/// Set only by tests that open a project; it stays null otherwise, which the
		/// null-conditional call in Dispose allows.
		/// </summary>
		Screen screen;
		/// <summary>
		/// Kept so a test can restart the same manager or check IsCooling once its countdown has
		/// ended.
		/// </summary>
		TimerManager timer;

		public void Dispose()
		{
			screen?.Quit();
		}

		// A TimerManager of the given count showing the trial text, started as TIMER_1 (cool-down) or TIMER_2.
		void Start(Activity activity, int count, Android.Widget.TextView text, bool coolDown)
		{
			timer = new TimerManager(activity, count, text, Resource.String.trial_remaining_time, coolDown ? TimerIndex.TIMER_1 : TimerIndex.TIMER_2);
			if (coolDown)
				timer.StartCoolDownTimer();
			else
				timer.StartTimer();
		}

		static int Stored()
		{
			// Returns -1 when the key is absent, so "never stored" differs from a stored 0.
			return Application.Current.GetSharedPreferences(TimerManager.PRES_COOLDOWN, FileCreationMode.Private).GetInt(TimerManager.KEY_REMAIN_TIME, -1);
		}

		void Open()
		{
			// The panel has no contents and a dark fill, so the only strongly green pixels on
			// screen come from the watermark.
			screen = TestApp.Open(new Dictionary<string, string> {
				{ "project.xml", "<Project Version=\"3\"><String name=\"FirstPanel\">main1</String><Int name=\"ScreenWidth\">1280</Int><Int name=\"ScreenHeight\">800</Int></Project>" },
				{ "panels/main1.xml", "<Panel><Color name=\"Color\">0xFF1E2A36</Color><Array name=\"Contents\"></Array></Panel>" } });
		}

		[Fact]
		public void PanelShowsRotatedWatermarkAndCountdown()
		{
			Open();
			Android.Widget.TextView countdown = Global.Activity.FindViewById<Android.Widget.TextView>(Resource.Id.cooldownText);
			TestApp.WaitFor(() => countdown.Text.Length > 0);
			Match m = Regex.Match(countdown.Text, @"^Trial: (\d+) min (\d+) s left$");
			Assert.True(m.Success, countdown.Text);
			// For example, "Trial: 4 min 58 s left" gives 4*60+58 = 298 seconds; the range allows
			// up to five seconds to pass before the text is read.
			int left = int.Parse(m.Groups[1].Value) * 60 + int.Parse(m.Groups[2].Value);
			Assert.InRange(left, TimerManager.RUN_TIME_MAX - 5, TimerManager.RUN_TIME_MAX);

			// The watermark's green fill: its pixels lie around the middle of the screen, spread
			// over more rows than the upright text is high (it is turned), none at the edges.
			screen.Draw();
			Bitmap shot = screen.Draw();
			int minX = int.MaxValue, maxX = 0, minY = int.MaxValue, maxY = 0;
			// Sampling every second pixel on both axes quarters the work, and the bounding box
			// stays accurate to two pixels.
			for (int y = 0; y < 800; y += 2)
				for (int x = 0; x < 1280; x += 2) {
					int c = shot.GetPixel(x, y);
					// The background 0xFF1E2A36 has green 0x2A below blue 0x36, so it never passes
					// this test of green leading both other channels by more than 40.
					if (Color.GetGreenComponent(c) > Color.GetRedComponent(c) + 40 && Color.GetGreenComponent(c) > Color.GetBlueComponent(c) + 40) {
						minX = Math.Min(minX, x); maxX = Math.Max(maxX, x);
						minY = Math.Min(minY, y); maxY = Math.Max(maxY, y);
					}
				}
			// The box centre must lie within 40 pixels of the screen centre (640, 400).
			Assert.InRange((minX + maxX) / 2, 600, 680);
			Assert.InRange((minY + maxY) / 2, 360, 440);
			Assert.True(maxY - minY > 120 && maxX - minX > 150, minX + "," + minY + " " + maxX + "," + maxY);
			Assert.True(minX > 100 && minY > 100 && maxX < 1180 && maxY < 700);
		}

		[Fact]
		public void RunCountdownEndsActivityAskingPurchase()
		{
			Open();
			Activity activity = Global.Activity;
			Stopwatch watch = Stopwatch.StartNew();
			// Starts a run countdown of 2 as TIMER_2; the elapsed bounds below allow for its ticks
			// plus scheduling delay.
			Start(activity, 2, activity.FindViewById<Android.Widget.TextView>(Resource.Id.cooldownText), false);
			TestApp.WaitFor(() => activity.IsFinishing, 8000);
			Assert.InRange(watch.ElapsedMilliseconds, 1500, 4000);
			Assert.Equal(Result.Ok, activity.ResultCode);
			Assert.True(activity.ResultData.GetBooleanExtra("ASK_PURCHASE", false));
		}

		/// <summary>
		/// A launch with no URL data and one with the "/alarm" path must both start the trial.
		/// </summary>
		[Theory]
		[InlineData(null)]
		[InlineData("/alarm")]
		public void TrialRunsFromTheProjectWhenNoPanelShows(string urlDataPath)
		{
			int runTime = TimerManager.RUN_TIME_MAX;
			// Shortens the trial so the activity finishes within the 8 second wait; the field is
			// static, so it is restored in finally for later tests.
			TimerManager.RUN_TIME_MAX = 3;
			try {
				// FirstPanel names no panel file: the panel cache has no current panel to build around
				screen = TestApp.Open(new Dictionary<string, string> {
					{ "project.xml", "<Project Version=\"3\"><String name=\"FirstPanel\">none</String><Int name=\"ScreenWidth\">1280</Int><Int name=\"ScreenHeight\">800</Int></Project>" },
					{ "panels/other.xml", "<Panel><Array name=\"Contents\"></Array></Panel>" } },
					waitForPanel: false, urlDataPath: urlDataPath);
				Activity activity = Global.Activity;
				Android.Widget.TextView countdown = activity.FindViewById<Android.Widget.TextView>(Resource.Id.cooldownText);
				TestApp.WaitFor(() => countdown.Text.StartsWith("Trial: "));
				TestApp.WaitFor(() => activity.IsFinishing, 8000);
				// No panel view was built, so the countdown ran without any panel.
				Assert.Null(Global.Activity.currPanelView);
				Assert.True(activity.ResultData.GetBooleanExtra("ASK_PURCHASE", false));
			} finally {
				TimerManager.RUN_TIME_MAX = runTime;
			}
		}

		[Fact]
		public void CoolDownStoresRemainingTimeAndHidesText()
		{
			TestApp.Start();
			Activity activity = new Activity();
			Android.Widget.TextView text = new Android.Widget.TextView(activity) { Visibility = ViewStates.Invisible };
			List<int> stored = new List<int>();
			// The visibility check right after this shows that starting the cool-down has already
			// made the text visible when OnUi returns.
			TestApp.OnUi(() => Start(activity, 3, text, true));
			Assert.Equal(ViewStates.Visible, text.Visibility);
			// Records each distinct stored value as it changes, until the text is hidden.
			TestApp.WaitFor(() => {
				if (stored.Count == 0 || stored[stored.Count - 1] != Stored())
					stored.Add(Stored());
				return text.Visibility == ViewStates.Invisible;
			}, 8000);
			// Values before the first 3 may be left over from earlier runs, so the sequence is
			// checked from the first 3 onward: it must step down by one to 0 with no value skipped
			// or repeated.
			Assert.Equal(new[] { 3, 2, 1, 0 }, stored.GetRange(stored.IndexOf(3), stored.Count - stored.IndexOf(3)));
			Assert.Equal("Trial: 0 min 0 s left", text.Text);
			Assert.False(timer.IsCooling);
		}

		[Fact]
		public void CountdownRestartedWhileRunningKeepsOneChain()
		{
			TestApp.Start();
			Activity activity = new Activity();
			Android.Widget.TextView text = new Android.Widget.TextView(activity);
			TestApp.OnUi(() => Start(activity, 3, text, true));
			TestApp.WaitFor(() => Stored() == 2);
			// The old chain's next tick is cancelled with its timer; before the mend it ran on the
			// disposed timer and its reschedule threw on the timer thread.
			timer.StartCoolDownTimer();
			// An expected sequence of 2, 1, 0 means the restarted countdown continues from the
			// stored value and that a single chain steps it, since a second live chain would skip
			// values.
			List<int> stored = new List<int> { Stored() };
			TestApp.WaitFor(() => {
				if (stored[stored.Count - 1] != Stored())
					stored.Add(Stored());
				return text.Visibility == ViewStates.Invisible;
			}, 8000);
			Assert.Equal(new[] { 2, 1, 0 }, stored);
			// After the countdown ends, the stored value staying 0 for a further 1.2 seconds shows
			// that no leftover tick is still running.
			Thread.Sleep(1200);
			Assert.Equal(0, Stored());
		}
	}
}
