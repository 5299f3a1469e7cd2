// Stands in for Mono.Android's Android.App types the app uses: the application, the activity
// with its lifecycle and window, dialogs and notifications.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	public enum Result
	{
		Canceled = 0,
		Ok = -1,
		FirstUser = 1
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class ApplicationAttribute : Attribute
	{
		public string Label { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public bool MainLauncher { get; set; }
		public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
	}

	public class Application : ContextWrapper
	{
		public static Application Current { get; private set; }

		public Application()
		{
			Current = this;
		}

		public virtual void OnCreate()
		{
		}
	}

	public class WindowManager : Java.Lang.Object, IWindowManager
	{
		readonly Display display = new Display();

		public Display DefaultDisplay { get { return display; } }
	}

	public class Activity : ContextWrapper
	{
		readonly Dictionary<int, Dialog> dialogs = new Dictionary<int, Dialog>();
		readonly WindowManager windowManager = new WindowManager();

		public Intent Intent { get; set; }
		public bool IsFinishing { get; private set; }
		public Result ResultCode { get; private set; }
		public Intent ResultData { get; private set; }
		public IWindowManager WindowManager { get { return windowManager; } }

		/// <summary>The root of the content: the view SetContentView gave.</summary>
		public View ContentView { get; private set; }

		/// <summary>Raised once when Finish is called; the device stand-in reports the result.</summary>
		public event EventHandler Finished;

		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnResume() { }
		protected virtual void OnPause() { }
		protected virtual void OnDestroy() { }

		public void PerformCreate(Bundle state) { OnCreate(state); }
		public void PerformStart() { OnStart(); }
		public void PerformResume() { OnResume(); }
		public void PerformPause() { OnPause(); }
		public void PerformDestroy() { OnDestroy(); }

		public void SetContentView(int layoutResId)
		{
			SetContentView(LayoutInflater.From(this).Inflate(layoutResId, null));
		}

		public void SetContentView(View view)
		{
			if (ContentView != null)
				ContentView.DispatchAttachedPublic(false);
			ContentView = view;
			view.DispatchAttachedPublic(true);
			View.WindowDirty = true;
		}

		public T FindViewById<T>(int id) where T : View
		{
			return ContentView == null ? null : ContentView.FindViewById<T>(id);
		}

		public void RunOnUiThread(Action action)
		{
			Looper looper = Looper.MainLooper;
			// With no main looper the action runs at once on the calling thread; Android always
			// has a main looper and posts from other threads.
			if (looper == null || looper.IsCurrentThread)
				action();
			else
				new Handler(looper).Post(action);
		}

		public void SetResult(Result resultCode)
		{
			ResultCode = resultCode;
		}

		public void SetResult(Result resultCode, Intent data)
		{
			ResultCode = resultCode;
			ResultData = data;
		}

		/// <summary>
		/// Only marks the activity and raises Finished; unlike Android, nothing here leads to
		/// OnPause or OnDestroy, which run only through PerformPause and PerformDestroy.
		/// </summary>
		public virtual void Finish()
		{
			if (IsFinishing)
				return;
			IsFinishing = true;
			if (Finished != null)
				Finished(this, EventArgs.Empty);
		}

		public void ShowDialog(int id)
		{
			Dialog dialog;
			if (!dialogs.TryGetValue(id, out dialog)) {
				dialog = OnCreateDialog(id);
				if (dialog == null)
					return;
				dialogs[id] = dialog;
			}
			OnPrepareDialog(id, dialog);
			dialog.Show();
		}

		protected virtual Dialog OnCreateDialog(int id)
		{
			return null;
		}

		protected virtual void OnPrepareDialog(int id, Dialog dialog)
		{
		}

		/// <summary>The Back key: the top dialog takes it first, else OnBackPressed.</summary>
		public virtual void OnBackPressed()
		{
			Finish();
		}
	}

	public interface IDialogInterface
	{
		void Dismiss();
		void Cancel();
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which)
		{
			Which = which;
		}

		public int Which { get; private set; }
	}

	public class DialogMultiChoiceClickEventArgs : DialogClickEventArgs
	{
		public DialogMultiChoiceClickEventArgs(int which, bool isChecked) : base(which)
		{
			IsChecked = isChecked;
		}

		public bool IsChecked { get; private set; }
	}

	public class DialogKeyEventArgs : EventArgs
	{
		public DialogKeyEventArgs(bool handled, Keycode keyCode, KeyEvent e)
		{
			Handled = handled;
			KeyCode = keyCode;
			Event = e;
		}

		public Keycode KeyCode { get; private set; }
		public KeyEvent Event { get; private set; }
		public bool Handled { get; set; }
	}

	/// <summary>
	/// A window above the activity's content, built from views: title, then content, then
	/// buttons. The shown dialogs are drawn and touched by the device stand-in, topmost last.
	/// </summary>
	public class Dialog : Java.Lang.Object, IDialogInterface
	{
		public static readonly List<Dialog> Shown = new List<Dialog>();

		protected readonly Context context;
		protected readonly LinearLayout root;
		protected readonly TextView titleView;
		protected readonly FrameLayout contentFrame;
		protected readonly LinearLayout buttonBar;

		public Dialog(Context context)
		{
			this.context = context;
			root = new LinearLayout(context) { Orientation = Orientation.Vertical };
			root.SetBackgroundColor(Android.Graphics.Color.White);
			titleView = new TextView(context) { TextSize = 22 };
			titleView.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, 48);
			contentFrame = new FrameLayout(context);
			contentFrame.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, 0, 1);
			buttonBar = new LinearLayout(context);
			buttonBar.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, 0);
			root.AddView(titleView);
			root.AddView(contentFrame);
			root.AddView(buttonBar);
		}

		public View DecorView { get { return root; } }
		public bool IsShowing { get; private set; }
		public event EventHandler<DialogKeyEventArgs> KeyPress;
		public event EventHandler DismissEvent;

		public void SetTitle(string title) { titleView.Text = title; }
		public void SetTitle(int resId) { titleView.Text = context.GetString(resId); }
		/// <summary>
		/// The flag is ignored here; on Android it decides whether a touch outside the dialog
		/// cancels it.
		/// </summary>
		public void SetCanceledOnTouchOutside(bool cancel) { }

		public void SetContentView(View view)
		{
			contentFrame.RemoveAllViews();
			if (view.Parent != null)
				((ViewGroup)view.Parent).RemoveView(view);
			contentFrame.AddView(view);
		}

		public void SetContentView(int layoutResId)
		{
			SetContentView(LayoutInflater.From(context).Inflate(layoutResId, null));
		}

		public T FindViewById<T>(int id) where T : View
		{
			return root.FindViewById<T>(id);
		}

		/// <summary>Lays the dialog out in the middle of the screen, above what is shown.</summary>
		public virtual void Show()
		{
			if (IsShowing)
				return;
			OnCreateOnce();
			int w = Android.Content.Res.Resources.ScreenWidth, h = Android.Content.Res.Resources.ScreenHeight;
			int dw = Math.Min(w - 40, 640), dh = Math.Min(h - 40, 480);
			root.DispatchAttachedPublic(true);
			root.Layout((w - dw) / 2, (h - dh) / 2, (w + dw) / 2, (h + dh) / 2);
			IsShowing = true;
			lock (Shown)
				Shown.Add(this);
			View.WindowDirty = true;
			Console.WriteLine("Dialog shown: " + titleView.Text);
		}

		bool created;

		void OnCreateOnce()
		{
			if (!created) {
				created = true;
				OnCreate(null);
			}
		}

		protected virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		public void Dismiss()
		{
			if (!IsShowing)
				return;
			IsShowing = false;
			lock (Shown)
				Shown.Remove(this);
			root.DispatchAttachedPublic(false);
			View.WindowDirty = true;
			Console.WriteLine("Dialog dismissed: " + titleView.Text);
			if (DismissEvent != null)
				DismissEvent(this, EventArgs.Empty);
		}

		/// <summary>
		/// Here Cancel is just Dismiss; Android also raises the dialog's cancel event before
		/// dismissing it.
		/// </summary>
		public void Cancel()
		{
			Dismiss();
		}

		/// <summary>The Back key: the key event first, then the dialog closes unless a KeyPress handler
		/// kept the key. As on Android, Handled starts true; a handler sets it false to pass the key on.</summary>
		public void OnBackPressed()
		{
			DialogKeyEventArgs args = new DialogKeyEventArgs(true, Keycode.Back, new KeyEvent(KeyEventActions.Up, Keycode.Back));
			if (KeyPress != null) {
				KeyPress(this, args);
				if (args.Handled)
					return;
			}
			Cancel();
		}

		protected Button AddButton(string text, Action onClick)
		{
			Button button = new Button(context) { Text = text };
			button.LayoutParameters = new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.MatchParent, 1);
			button.Click += (s, e) => onClick();
			buttonBar.AddView(button);
			buttonBar.LayoutParameters.Height = 56;
			return button;
		}
	}

	public class AlertDialog : Dialog
	{
		public AlertDialog(Context context) : base(context)
		{
		}

		internal Action populate;

		/// <summary>The list of choices; its rows are added when the dialog is first shown.</summary>
		public ListView ListView { get; internal set; }

		protected override void OnCreate(Bundle savedInstanceState)
		{
			if (populate != null)
				populate();
		}

		public void SetView(View view)
		{
			SetContentView(view);
		}

		readonly Dictionary<int, Button> buttons = new Dictionary<int, Button>();

		/// <summary>
		/// Unlike Android, where a button click also dismisses the dialog, a click here only runs
		/// the handler; a second call adds another button instead of replacing the first.
		/// </summary>
		public void SetButton(string text, EventHandler<DialogClickEventArgs> handler)
		{
			buttons[-1] = AddButton(text, () => handler(this, new DialogClickEventArgs(-1)));
		}

		public void SetButton2(string text, EventHandler<DialogClickEventArgs> handler)
		{
			buttons[-2] = AddButton(text, () => handler(this, new DialogClickEventArgs(-2)));
		}

		/// <summary>The positive (-1) or negative (-2) button.</summary>
		public Button GetButton(int whichButton)
		{
			Button button;
			buttons.TryGetValue(whichButton, out button);
			return button;
		}

		public class Builder : Java.Lang.Object
		{
			readonly Context context;
			string title;
			View view;
			string[] items;
			bool[] checkedItems;
			int checkedItem = -1;
			EventHandler<DialogClickEventArgs> singleHandler;
			EventHandler<DialogMultiChoiceClickEventArgs> multiHandler;
			readonly List<KeyValuePair<string, EventHandler<DialogClickEventArgs>>> buttons = new List<KeyValuePair<string, EventHandler<DialogClickEventArgs>>>();

			public Builder(Context context)
			{
				this.context = context;
			}

			public Builder SetTitle(string text) { title = text; return this; }
			public Builder SetTitle(int resId) { title = context.GetString(resId); return this; }
			public Builder SetView(View v) { view = v; return this; }

			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
			{
				buttons.Add(new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler));
				return this;
			}

			public Builder SetPositiveButton(int resId, EventHandler<DialogClickEventArgs> handler)
			{
				return SetPositiveButton(context.GetString(resId), handler);
			}

			public Builder SetSingleChoiceItems(int itemsId, int checkedItem, EventHandler<DialogClickEventArgs> handler)
			{
				items = context.Resources.GetStringArray(itemsId);
				this.checkedItem = checkedItem;
				singleHandler = handler;
				multiHandler = null;
				return this;
			}

			public Builder SetMultiChoiceItems(string[] items, bool[] checkedItems, EventHandler<DialogMultiChoiceClickEventArgs> handler)
			{
				this.items = items;
				this.checkedItems = checkedItems;
				multiHandler = handler;
				singleHandler = null;
				return this;
			}

			/// <summary>Builds the dialog: title, a row per choice (marked when chosen), the buttons.</summary>
			public AlertDialog Create()
			{
				AlertDialog dialog = new AlertDialog(context);
				if (title != null)
					dialog.SetTitle(title);
				if (view != null)
					dialog.SetView(view);
				if (items != null) {
					ListView list = new ListView(context);
					dialog.ListView = list;
					dialog.SetView(list);
					string[] shownItems = items;
					bool[] chosen = checkedItems;
					int chosenItem = checkedItem;
					EventHandler<DialogClickEventArgs> single = singleHandler;
					EventHandler<DialogMultiChoiceClickEventArgs> multi = multiHandler;
					dialog.populate = () => {
						for (int i = 0; i < shownItems.Length; i++) {
							int which = i;
							TextView row = new TextView(context) { Clickable = true };
							row.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, 48);
							Action mark = () => row.Text = ((chosen != null ? chosen[which] : which == chosenItem) ? "[x] " : "[ ] ") + shownItems[which];
							mark();
							// In single-choice mode a click calls the handler but the mark stays
							// on the first checked row, where Android moves the check to the
							// clicked row.
							row.Click += (s, e) => {
								if (multi != null) {
									chosen[which] = !chosen[which];
									mark();
									multi(dialog, new DialogMultiChoiceClickEventArgs(which, chosen[which]));
								} else if (single != null)
									single(dialog, new DialogClickEventArgs(which));
							};
							list.AddView(row);
						}
					};
				}
				foreach (KeyValuePair<string, EventHandler<DialogClickEventArgs>> b in buttons)
					dialog.SetButton(b.Key, b.Value);
				return dialog;
			}

			public AlertDialog Show()
			{
				AlertDialog dialog = Create();
				dialog.Show();
				return dialog;
			}
		}
	}

	[Flags]
	public enum NotificationDefaults
	{
		Sound = 1,
		Vibrate = 2,
		Lights = 4,
		All = -1
	}

	public class Notification : Java.Lang.Object
	{
		public string Title;
		public string Text;

		public class Builder : Java.Lang.Object
		{
			readonly Notification notification = new Notification();

			public Builder(Context context)
			{
			}

			public Builder SetContentTitle(string title) { notification.Title = title; return this; }
			public Builder SetContentText(string text) { notification.Text = text; return this; }
			/// <summary>
			/// The icon and the defaults are dropped here, so no sound, vibration or lights result.
			/// </summary>
			public Builder SetSmallIcon(int icon) { return this; }
			public Builder SetDefaults(NotificationDefaults defaults) { return this; }
			public Notification Build() { return notification; }
		}
	}

	public class NotificationManager : Java.Lang.Object
	{
		/// <summary>
		/// Writes a line to the console instead of posting anything; the id replaces nothing.
		/// </summary>
		public void Notify(int id, Notification notification)
		{
			Console.WriteLine("NotificationManager: notify " + id + ": " + notification.Title + ": " + notification.Text);
		}
	}
}
