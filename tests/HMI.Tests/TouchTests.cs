/*
 * Drives a running HMIActivity the way a user would, with taps, multi-pointer touches, drags and
 * typed text through Screen, and reads the results back. Results come from variables read on the
 * UI thread or pixels from Screen.Draw. Each test opens a project with variables A (INT, 0..100),
 * B (BOOL), C (INT) and D (DINT), and its main1 panel is built from Button, Slider and Panel.
 * main2 is green and other1 red, so a single pixel tells them apart. The opened Screen is kept in
 * a field so Dispose quits it after each test, even one whose assertion failed.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Widget;
using Device;
using HMI.Utils;
using HMI.Views;
using Xunit;

namespace HMI.Tests
{
	/// <summary>
	/// What a user does with a panel, through the device stand-in's touches: actions, panel
	/// changes, swipe, pinch-zoom and the value editor.
	/// </summary>
	[Collection("Global")]
	public class TouchTests : IDisposable
	{
		/// <summary>
		/// Holds the last screen opened; a test that opens twice overwrites it, and Dispose quits
		/// only the last.
		/// </summary>
		Screen screen;

		// A 100 x 100 button at (x, 0) whose OnTouchUp holds the given actions.
		internal static string Button(string name, int x, string actions, string key = "OnTouchUp")
		{
			// key picks which event array holds the actions: "OnTouchUp" by default, or
			// "OnTouchDown" for actions on press. With Y at 0, a button at x is hit by a tap at (x
			// + 50, 50).
			return "<Rectangle name=\"" + name + "\"><Float name=\"X\">" + x + "</Float><Float name=\"Y\">0</Float>"
				+ "<Float name=\"Width\">100</Float><Float name=\"Height\">100</Float><Color name=\"Color\">0xFF3A8FD8</Color>"
				+ "<Array name=\"Events\"><Array name=\"" + key + "\">" + actions + "</Array></Array></Rectangle>";
		}

		static string Panel(string color, string contents)
		{
			return "<Panel><Color name=\"Color\">" + color + "</Color><Array name=\"Contents\">" + contents + "</Array></Panel>";
		}

		static Dictionary<string, string> Project(string main1)
		{
			// The A limits 0..100 are what the value editor shows as "Max: 100" and what makes it
			// refuse 250.
			return new Dictionary<string, string> {
				{ "project.xml", "<Project Version=\"3\"><String name=\"FirstPanel\">main1</String><Int name=\"ScreenWidth\">1280</Int><Int name=\"ScreenHeight\">800</Int>"
					+ "<Array name=\"Variables\">"
					+ "<Variable name=\"A\"><String name=\"DataType\">INT</String><Int name=\"MinValue\">0</Int><Int name=\"MaxValue\">100</Int></Variable>"
					+ "<Variable name=\"B\"><String name=\"DataType\">BOOL</String></Variable>"
					+ "<Variable name=\"C\"><String name=\"DataType\">INT</String></Variable>"
					+ "<Variable name=\"D\"><String name=\"DataType\">DINT</String></Variable>"
					+ "</Array></Project>" },
				{ "panels/main1.xml", main1 },
				{ "panels/main2.xml", Panel("0xFF00AA00", "") },
				{ "panels/other1.xml", Panel("0xFFAA0000", "") },
			};
		}

		static int Var(string name)
		{
			int v = 0;
			// The read runs through OnUi on the UI thread, and v is returned after OnUi comes
			// back.
			TestApp.OnUi(() => v = Global.Project.Variables[name].ValueAsInt());
			return v;
		}

		static string Shown()
		{
			string name = null;
			TestApp.OnUi(() => name = Global.Activity.currPanelView.coreStruct.Name);
			return name;
		}

		public void Dispose()
		{
			if (screen != null)
				screen.Quit();
		}

		[Fact]
		public void TouchRunsTheWidgetsActionsUnlessTheirConditionIsFalse()
		{
			// Tracing the taps below: A goes +1, +1, then -1 on press, ending at 1, and B toggles
			// to 1. C gains 5, then 100 from the layer's child and 1000 from the selector's shown
			// child, giving 1105. Off's 99 and Hidden's 10000 must never apply.
			screen = TestApp.Open(Project(Panel("0xFF000000",
				Button("Inc", 0, "<IncrementAction name=\"i\"><Int name=\"Result\">@Var:A</Int></IncrementAction>")
				+ Button("Tog", 100, "<ToggleAction name=\"t\"><Bool name=\"Result\">@Var:B</Bool></ToggleAction>")
				+ Button("Add", 200, "<AddAction name=\"a\"><Int name=\"Result\">@Var:C</Int><Int name=\"Operand\">5</Int></AddAction>")
				+ Button("Off", 300, "<SetValueAction name=\"s\"><Bool name=\"ExecuteCondition\">false</Bool><Int name=\"Result\">@Var:C</Int><Int name=\"Operand\">99</Int></SetValueAction>")
				+ Button("Down", 400, "<DecrementAction name=\"d\"><Int name=\"Result\">@Var:A</Int></DecrementAction>", "OnTouchDown")
				+ "<LayerGroup name=\"Layer\"><Float name=\"X\">0</Float><Float name=\"Y\">200</Float><Float name=\"Width\">200</Float><Float name=\"Height\">200</Float>"
				+ "<Array name=\"Children\">" + Button("InLayer", 0, "<AddAction name=\"l\"><Int name=\"Result\">@Var:C</Int><Int name=\"Operand\">100</Int></AddAction>") + "</Array></LayerGroup>"
				// Only the selector's shown child takes the touch
				+ "<Selector name=\"Sel\"><Float name=\"X\">300</Float><Float name=\"Y\">200</Float><Float name=\"Width\">100</Float><Float name=\"Height\">100</Float>"
				+ "<Int name=\"SelectedIndex\">0</Int><Array name=\"Selections\">"
				+ Button("Shown", 0, "<AddAction name=\"s0\"><Int name=\"Result\">@Var:C</Int><Int name=\"Operand\">1000</Int></AddAction>")
				+ Button("Hidden", 0, "<AddAction name=\"s1\"><Int name=\"Result\">@Var:C</Int><Int name=\"Operand\">10000</Int></AddAction>") + "</Array></Selector>")));

			// Each tap hits the centre of one button, in the order Inc, Inc, Tog, Add, Off.
			screen.Tap(50, 50);
			screen.Tap(50, 50);
			screen.Tap(150, 50);
			screen.Tap(250, 50);
			screen.Tap(350, 50);
			screen.Touch("down", 0, 450, 50);
			// Down's decrement has already run on the press, before any up.
			Assert.Equal(1, Var("A"));
			screen.Touch("up", 0, 450, 50);
			// The layer sits at (0, 200), so (50, 250) hits its child button; (350, 250) falls in
			// the selector at (300, 200).
			screen.Tap(50, 250);
			screen.Tap(350, 250);

			Assert.Equal(1, Var("A"));
			Assert.Equal(1, Var("B"));
			Assert.Equal(1105, Var("C"));
		}

		[Fact]
		public void ChangePanelShowsTheNamedPanelAndCloseProjectFinishes()
		{
			screen = TestApp.Open(Project(Panel("0xFF000000",
				Button("Go", 0, "<ChangePanelAction name=\"g\"><String name=\"PanelName\">other1</String></ChangePanelAction>"))));
			screen.Tap(50, 50);
			// Waiting until switchingPanel is also false ensures the frame drawn next shows the
			// finished switch.
			TestApp.WaitFor(() => Global.Activity.currPanelView.coreStruct.Name == "other1" && !Global.Activity.switchingPanel);
			// (100, 700) lies well below the button, so it shows other1's red background.
			Assert.Equal(0xFFAA0000u, (uint)screen.Draw().GetPixel(100, 700));

			screen = TestApp.Open(Project(Panel("0xFF000000", Button("Close", 0, "<CloseProjectAction name=\"c\"></CloseProjectAction>"))));
			screen.Tap(50, 50);
			// Checked straight after the tap, with no WaitFor.
			Assert.True(Global.Activity.IsFinishing);
		}

		[Fact]
		public void SwipePagesThroughTheGroupUnlessZoomed()
		{
			screen = TestApp.Open(Project(Panel("0xFF000000", "")));
			PanelView first = null;
			TestApp.OnUi(() => first = Global.Activity.currPanelView);

			// A pinch zooms about its focus; while zoomed a drag pans instead of paging.
			screen.Touch("down", 0, 540, 400);
			screen.Touch("down", 1, 740, 400);
			screen.Touch("move", 1, 840, 400);
			screen.Touch("move", 1, 940, 400);
			screen.Touch("up", 1, 940, 400);
			screen.Touch("up", 0, 540, 400);
			float zoom = 0;
			TestApp.OnUi(() => zoom = first.nativeView.GetScaleFactor());
			// The range allows a little less than the full 2x span ratio.
			Assert.InRange(zoom, 1.5f, 2f);
			// While zoomed, the drag keeps main1 and moves the view instead, seen in ScreenLeft.
			Drag(1000, 300);
			Assert.Equal("main1", Shown());
			Assert.True(first.nativeView.ScreenLeft > 0);

			// Back at 1x, a drag of more than a third of the width moves to the next page.
			TestApp.OnUi(() => first.nativeView.SetViewGroupPosition(new Android.Graphics.PointF(), new Android.Graphics.PointF(), 1));
			// 700 px leftwards is more than a third of 1280 (about 427).
			Drag(1000, 300);
			TestApp.WaitFor(() => Global.Activity.currPanelView.coreStruct.Name == "main2");
			Assert.Equal(0xFF00AA00u, (uint)screen.Draw().GetPixel(100, 700));
			Drag(300, 1000);
			// The drag back must return to the very same PanelView instance that first showed.
			TestApp.WaitFor(() => Global.Activity.currPanelView == first);
		}

		// Taps the middle of a view, at its place on the screen.
		void TapView(Android.Views.View view)
		{
			// Left and Top are relative to the parent, so they are summed up the chain until the
			// parent is no View. That gives the centre's place on the screen.
			float x = view.Width / 2f, y = view.Height / 2f;
			for (Android.Views.View v = view; v != null; v = v.Parent as Android.Views.View) {
				x += v.Left;
				y += v.Top;
			}
			screen.Tap(x, y);
		}

		void Drag(int fromX, int toX)
		{
			screen.Touch("down", 0, fromX, 400);
			for (int i = 1; i <= 4; i++)
				screen.Touch("move", 0, fromX + (toX - fromX) * i / 4, 400);
			screen.Touch("up", 0, toX, 400);
		}

		// A 400 x 100 slider at (0, 0) over 0..100 in steps of 10; its 40 px thumb travels 360 px.
		static string Slider(string variable, string members = "")
		{
			// MarkerPath, BarPath and InsetPath point into the part's own Children. SnapInterval
			// 10 rounds the written value to a multiple of 10.
			return "<SliderPart name=\"Slider\"><Float name=\"X\">0</Float><Float name=\"Y\">0</Float><Float name=\"Width\">400</Float><Float name=\"Height\">100</Float>"
				+ "<String name=\"Variable\">" + variable + "</String><Float name=\"Min\">0</Float><Float name=\"Max\">100</Float><String name=\"Orientation\">Horizontal</String>" + members
				+ "<Float name=\"SnapInterval\">10</Float><Path name=\"MarkerPath\">#Part:Children.Inset.Children.Marker</Path><Path name=\"BarPath\">#Part:Children.Inset.Children.Bar</Path>"
				+ "<Path name=\"InsetPath\">#Part:Children.Inset</Path><Array name=\"Children\"><Group name=\"Inset\"><Float name=\"X\">0</Float><Float name=\"Y\">0</Float>"
				+ "<Float name=\"Width\">400</Float><Float name=\"Height\">100</Float><Array name=\"Children\"><Rectangle name=\"Bar\"><Color name=\"Color\">0xFF3AD88F</Color></Rectangle>"
				+ "<Ellipse name=\"Marker\"><Float name=\"Width\">40</Float><Float name=\"Height\">40</Float><Color name=\"Color\">0xFFFFFFFF</Color></Ellipse>"
				+ "</Array></Group></Array></SliderPart>";
		}

		[Fact]
		public void SliderFollowsTheFingerAndWritesTheSnappedValue()
		{
			screen = TestApp.Open(Project(Panel("0xFF000000", Slider("@Var:A"))));
			// At value 0 the 40 px thumb spans 0..40, so x = 20 grabs its centre.
			screen.Touch("down", 0, 20, 50);
			screen.Touch("move", 0, 120, 50);
			screen.Touch("move", 0, 200, 50);
			bool pressed = false;
			// Mid-drag, before the finger lifts, the thumb reports being held.
			TestApp.OnUi(() => pressed = ((SliderPartView)Global.Activity.currPanelView.childViews[0]).ThumbIsPressed);
			Assert.True(pressed);
			screen.Touch("up", 0, 200, 50);
			// 180 px of 360 is 50.
			Assert.Equal(50, Var("A"));
		}

		[Fact]
		public void ATouchTheSystemCancelsLeavesNoViewBoundAndNoVariableLocked()
		{
			// The slider's Variable is @Part:Target, which resolves through the part's Target
			// member to A. RealtimeUpdate is set, and an Add button sits at x = 500.
			screen = TestApp.Open(Project(Panel("0xFF000000", Slider("@Part:Target", "<String name=\"Target\">@Var:A</String><Bool name=\"RealtimeUpdate\">true</Bool>") + Button("Add", 500, "<AddAction name=\"a\"><Int name=\"Result\">@Var:C</Int><Int name=\"Operand\">5</Int></AddAction>"))));
			// a live slider's thumb held down (its variable given through a member of the part), then the system
			// cancels the touch
			screen.Touch("down", 0, 20, 50);
			// Holding the thumb locks A.
			Assert.True(Global.Project.Variables["A"].IsLocked);
			// A Cancel event is delivered straight to the panel's native view on the UI thread, as
			// the system would send it.
			TestApp.OnUi(() => Global.Activity.currPanelView.nativeView.OnTouchEvent(
				Android.Views.MotionEvent.Obtain(0, 0, Android.Views.MotionEventActions.Cancel, 20, 50, Android.Views.MetaKeyStates.None)));
			// After the cancel, a tap elsewhere must still reach the Add button, which gives C =
			// 5.
			screen.Tap(550, 50);
			Assert.Equal(5, Var("C"));
			Assert.False(Global.Project.Variables["A"].IsLocked);
		}

		[Fact]
		public void ValueEditorWritesWhatTheVariableTakesAndRefusesTheRest()
		{
			screen = TestApp.Open(Project(Panel("0xFF000000",
				Button("Edit", 0, "<EditValueWithKeyboardAction name=\"e\"><Bool name=\"IsActive\">true</Bool><String name=\"EditTitle\">Level</String>"
					+ "<Int name=\"Value\">@Var:A</Int></EditValueWithKeyboardAction>"))));
			screen.Tap(50, 50);
			Dialog dialog = null;
			// The assignment inside the condition keeps the first dialog shown once one appears.
			TestApp.WaitFor(() => (dialog = Dialog.Shown.Count > 0 ? Dialog.Shown[0] : null) != null);
			Assert.True(Global.Activity.IsEditDialogShowing);
			// The editor opens on A's current value, and its max line comes from A's MaxValue.
			Assert.Equal("0", dialog.FindViewById<EditText>(Resource.Id.editValueEditText).Text);
			Assert.Equal("Max: 100", dialog.FindViewById<Android.Widget.TextView>(Resource.Id.editValueMaxText).Text);

			screen.Type("42");
			// -1 is Android's positive (OK) button; TapView presses it at its place on screen.
			TapView(((AlertDialog)dialog).GetButton(-1));
			Assert.Equal(42, Var("A"));
			Assert.False(Global.Activity.IsEditDialogShowing);
			// Closing the editor also releases the panel's gesture lock.
			Assert.False(Global.Activity.currPanelView.nativeView.mIsGestureLocked);

			screen.Tap(50, 50);
			screen.Type("250");
			// The same dialog object is pressed again. 250 is above A's MaxValue of 100, so it is
			// refused and A keeps 42.
			TapView(((AlertDialog)dialog).GetButton(-1));
			Assert.Equal(42, Var("A"));
		}

		[Fact]
		public void ValueEditorShowsIntegersAsThePanelAndWritesThemBackScaled()
		{
			screen = TestApp.Open(Project(Panel("0xFF000000",
				Button("Scaled", 0, "<EditValueWithKeyboardAction name=\"e\"><Bool name=\"IsActive\">true</Bool><Int name=\"DecimalDigits\">2</Int>"
					+ "<Int name=\"Value\">@Var:C</Int></EditValueWithKeyboardAction>")
				+ Button("Grouped", 100, "<EditValueWithKeyboardAction name=\"e\"><Bool name=\"IsActive\">true</Bool><Bool name=\"EnableDigitGrouping\">true</Bool>"
					+ "<Int name=\"Value\">@Var:D</Int></EditValueWithKeyboardAction>"))));
			// The values are set on the UI thread before the editors open.
			TestApp.OnUi(() => { Global.Project.Variables["C"].SetIntValue(1234); Global.Project.Variables["D"].SetIntValue(1234567); });
			screen.Tap(50, 50);
			Dialog dialog = null;
			TestApp.WaitFor(() => (dialog = Dialog.Shown.Count > 0 ? Dialog.Shown[0] : null) != null);
			EditText edit = dialog.FindViewById<EditText>(Resource.Id.editValueEditText);
			// With DecimalDigits 2, C's 1234 is shown as 12.34.
			Assert.Equal("12.34", edit.Text);
			screen.Type("15.5");
			TapView(((AlertDialog)dialog).GetButton(-1));
			// Typed 15.5 is written back scaled by 100, which gives 1550.
			Assert.Equal(1550, Var("C"));

			// OK on the grouped text as shown writes it back, over a change made meanwhile
			screen.Tap(150, 50);
			// The EditText found in the first dialog now holds D's text, grouped with commas.
			Assert.Equal("1,234,567", edit.Text);
			// D is changed while the editor is open.
			TestApp.OnUi(() => Global.Project.Variables["D"].SetIntValue(5));
			TapView(((AlertDialog)dialog).GetButton(-1));
			// OK writes the shown 1,234,567 back over the 5, without the commas.
			Assert.Equal(1234567, Var("D"));
		}
	}
}
