// Stands in for Mono.Android's Android.Support.V4 pager, Android.Webkit, Android.Media,
// Android.Speech.Tts, Android.Hardware, Android.Net and the remaining namespaces the app imports.
// The device parts keep what they are given and print one line per call.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace Android.Support.V4.View
{
	public abstract class PagerAdapter : Java.Lang.Object
	{
		public const int PositionNone = -2;
		public const int PositionUnchanged = -1;
		internal event EventHandler Changed;

		public abstract int Count { get; }
		public abstract bool IsViewFromObject(Android.Views.View view, Java.Lang.Object @object);
		/// <summary>
		/// Returns null here, and ViewPager skips a null item; the support library's PagerAdapter
		/// throws UnsupportedOperationException when InstantiateItem or DestroyItem is not
		/// overridden.
		/// </summary>
		public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) { return null; }
		public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) { }
		public virtual int GetItemPosition(Java.Lang.Object @object) { return PositionUnchanged; }

		public void NotifyDataSetChanged()
		{
			if (Changed != null)
				Changed(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// Pages through its adapter: the current page and its neighbours are instantiated, each page
	/// fills the pager, and a horizontal drag of more than a third of its width moves one page.
	/// </summary>
	public class ViewPager : ViewGroup
	{
		public class PageSelectedEventArgs : EventArgs
		{
			public PageSelectedEventArgs(int position) { Position = position; }
			public int Position { get; private set; }
		}

		public class PageScrollStateChangedEventArgs : EventArgs
		{
			public PageScrollStateChangedEventArgs(int state) { State = state; }
			public int State { get; private set; }
		}

		public const int ScrollStateIdle = 0;
		public const int ScrollStateDragging = 1;

		PagerAdapter adapter;
		int currentItem;
		readonly Dictionary<int, Java.Lang.Object> items = new Dictionary<int, Java.Lang.Object>();
		float downX, dragX;
		bool dragging;

		public ViewPager(Context context) : base(context)
		{
		}

		public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public event EventHandler<PageSelectedEventArgs> PageSelected;
		public event EventHandler<PageScrollStateChangedEventArgs> PageScrollStateChanged;

		public PagerAdapter Adapter
		{
			get { return adapter; }
			set {
				foreach (KeyValuePair<int, Java.Lang.Object> item in new List<KeyValuePair<int, Java.Lang.Object>>(items))
					if (adapter != null)
						adapter.DestroyItem(this, item.Key, item.Value);
				items.Clear();
				if (adapter != null)
					adapter.Changed -= OnChanged;
				adapter = value;
				currentItem = 0;
				if (adapter != null)
					adapter.Changed += OnChanged;
				Populate();
			}
		}

		public int CurrentItem
		{
			get { return currentItem; }
			set { SetCurrentItem(value, false); }
		}

		public void SetCurrentItem(int item, bool smoothScroll)
		{
			// Out-of-range items are ignored here, while ViewPager clamps them to the first or
			// last page; smoothScroll is also ignored, so the page changes at once.
			if (adapter == null || item < 0 || item >= adapter.Count)
				return;
			bool changed = item != currentItem;
			currentItem = item;
			Populate();
			if (changed && PageSelected != null)
				PageSelected(this, new PageSelectedEventArgs(item));
		}

		void OnChanged(object sender, EventArgs e)
		{
			foreach (KeyValuePair<int, Java.Lang.Object> item in new List<KeyValuePair<int, Java.Lang.Object>>(items)) {
				// Only PositionNone is acted on; any other returned position keeps the item under
				// its old key, whereas ViewPager moves items to a changed position.
				int position = adapter.GetItemPosition(item.Value);
				if (position == PagerAdapter.PositionNone) {
					items.Remove(item.Key);
					adapter.DestroyItem(this, item.Key, item.Value);
				}
			}
			Populate();
		}

		void Populate()
		{
			if (adapter == null)
				return;
			foreach (KeyValuePair<int, Java.Lang.Object> item in new List<KeyValuePair<int, Java.Lang.Object>>(items)) {
				if (Math.Abs(item.Key - currentItem) > 1) {
					items.Remove(item.Key);
					adapter.DestroyItem(this, item.Key, item.Value);
				}
			}
			for (int i = Math.Max(0, currentItem - 1); i <= Math.Min(adapter.Count - 1, currentItem + 1); i++) {
				if (!items.ContainsKey(i)) {
					Java.Lang.Object obj = adapter.InstantiateItem(this, i);
					if (obj != null)
						items[i] = obj;
				}
			}
			LayoutPages();
		}

		void LayoutPages()
		{
			for (int c = 0; c < ChildCount; c++) {
				Android.Views.View child = GetChildAt(c);
				int position = -1;
				foreach (KeyValuePair<int, Java.Lang.Object> item in items)
					if (adapter.IsViewFromObject(child, item.Value))
						position = item.Key;
				int offset = (position - currentItem) * Width + (int)dragX;
				child.Visibility = position < 0 ? ViewStates.Gone : ViewStates.Visible;
				child.Layout(offset, 0, offset + Width, Height);
			}
			Invalidate();
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			LayoutPages();
		}

		public override bool OnInterceptTouchEvent(MotionEvent ev)
		{
			switch (ev.Action & MotionEventActions.Mask) {
			case MotionEventActions.Down:
				downX = ev.GetX();
				dragging = false;
				return false;
			case MotionEventActions.Move:
				if (!dragging && ev.PointerCount == 1 && Math.Abs(ev.GetX() - downX) > 16)
					StartDrag();
				return dragging;
			}
			return dragging;
		}

		void StartDrag()
		{
			dragging = true;
			if (PageScrollStateChanged != null)
				PageScrollStateChanged(this, new PageScrollStateChangedEventArgs(ScrollStateDragging));
		}

		public override bool OnTouchEvent(MotionEvent ev)
		{
			switch (ev.Action & MotionEventActions.Mask) {
			case MotionEventActions.Down:
				downX = ev.GetX();
				return true;
			case MotionEventActions.Move:
				if (!dragging)
					StartDrag();
				dragX = ev.GetX() - downX;
				LayoutPages();
				return true;
			case MotionEventActions.Up:
			case MotionEventActions.Cancel:
				if (!dragging)
					return true;
				float moved = ev.GetX() - downX;
				dragX = 0;
				dragging = false;
				int target = currentItem;
				// Only the drag distance decides the page here; ViewPager also takes fling
				// velocity into account.
				if (moved < -Width / 3f)
					target++;
				else if (moved > Width / 3f)
					target--;
				// The state goes straight back to idle; ViewPager reports a settling state between
				// dragging and idle.
				if (PageScrollStateChanged != null)
					PageScrollStateChanged(this, new PageScrollStateChangedEventArgs(ScrollStateIdle));
				if (target != currentItem)
					SetCurrentItem(target, true);
				else
					LayoutPages();
				return true;
			}
			return false;
		}
	}
}

namespace Android.Support.V4.Widget
{
	internal static class _Ns
	{
	}
}

namespace Android.Provider
{
	internal static class _Ns
	{
	}
}

namespace Android.Net
{
	public class Uri : Java.Lang.Object
	{
		readonly string text;

		Uri(string text)
		{
			this.text = text;
		}

		public static Uri Parse(string text)
		{
			return new Uri(text);
		}

		public override string ToString()
		{
			return text;
		}
	}
}

namespace Android.Content.Res
{
	public class ColorStateList : Java.Lang.Object
	{
		public ColorStateList(int[][] states, int[] colors)
		{
			DefaultColor = colors.Length > 0 ? colors[0] : 0;
		}

		public int DefaultColor { get; private set; }
	}
}

namespace Android.Webkit
{
	public class WebSettings : Java.Lang.Object
	{
		public enum PluginState
		{
			On,
			OnDemand,
			Off
		}

		public bool JavaScriptEnabled { get; set; }
		public bool PluginsEnabled { get; set; }
		public bool LoadWithOverviewMode { get; set; }
		public bool UseWideViewPort { get; set; }
		public void SetPluginState(PluginState state) { }
	}

	public class JsResult : Java.Lang.Object
	{
		public void Confirm() { }
		public void Cancel() { }
	}

	public class WebChromeClient : Java.Lang.Object
	{
		public virtual bool OnJsAlert(WebView view, string url, string message, JsResult result) { return false; }
	}

	public class WebViewClient : Java.Lang.Object
	{
		public virtual bool ShouldOverrideUrlLoading(WebView view, string url) { return false; }
	}

	/// <summary>Keeps its URL and draws it; loads nothing.</summary>
	public class WebView : Android.Widget.TextView
	{
		readonly WebSettings settings = new WebSettings();

		public WebView(Context context) : base(context)
		{
			SetBackgroundColor(Color.White);
		}

		public WebSettings Settings { get { return settings; } }
		public string Url { get; private set; }
		public void SetWebChromeClient(WebChromeClient client) { }
		public void SetWebViewClient(WebViewClient client) { }

		public void LoadUrl(string url)
		{
			Url = url;
			Text = url;
			Console.WriteLine("WebView: load " + url);
		}
	}
}

namespace Android.Media
{
	public enum Stream
	{
		Music = 3
	}

	public class MediaPlayer : Java.Lang.Object
	{
		string source;

		public static MediaPlayer Create(Context context, int resid)
		{
			return new MediaPlayer { source = "raw/" + Android.Content.Res.Resources.NameOf(resid, "Raw") };
		}

		public static MediaPlayer Create(Context context, Android.Net.Uri uri)
		{
			return new MediaPlayer { source = uri.ToString() };
		}

		public void SetDataSource(string path)
		{
			if (source != null)
				throw new InvalidOperationException("MediaPlayer: data source already set");
			source = path;
		}

		public void SetAudioStreamType(Stream stream) { }
		public void Prepare() { }
		public void Start() { Console.WriteLine("MediaPlayer: play " + source); }
		public void Stop() { Console.WriteLine("MediaPlayer: stop " + source); }
		public void Reset() { source = null; }
		/// <summary>
		/// Release only clears the source, so this player still takes a new one; a released Android
		/// MediaPlayer can't be used again.
		/// </summary>
		public void Release() { source = null; }
	}
}

namespace Android.Speech.Tts
{
	public enum OperationResult
	{
		Success = 0,
		Error = -1
	}

	public enum QueueMode
	{
		Flush = 0,
		Add = 1
	}

	public class TextToSpeech : Java.Lang.Object
	{
		public interface IOnInitListener
		{
			void OnInit(OperationResult status);
		}

		public TextToSpeech(Context context, IOnInitListener listener)
		{
			Console.WriteLine("TextToSpeech: init");
			// OnInit runs inside the constructor here, before it returns; Android calls it later,
			// once the engine is ready.
			if (listener != null)
				listener.OnInit(OperationResult.Success);
		}

		public OperationResult Speak(string text, QueueMode mode, Android.OS.Bundle parameters, string utteranceId)
		{
			Console.WriteLine("TextToSpeech: speak \"" + text + "\"");
			return OperationResult.Success;
		}

		public OperationResult SetSpeechRate(float rate)
		{
			Console.WriteLine("TextToSpeech: rate " + rate);
			return OperationResult.Success;
		}

		public OperationResult SetPitch(float pitch)
		{
			Console.WriteLine("TextToSpeech: pitch " + pitch);
			return OperationResult.Success;
		}
	}
}

namespace Android.Hardware
{
	public enum SensorType
	{
		Accelerometer = 1,
		MagneticField = 2,
		Orientation = 3,
		Gyroscope = 4,
		Light = 5,
		Pressure = 6,
		Proximity = 8,
		Gravity = 9,
		LinearAcceleration = 10,
		RotationVector = 11,
		RelativeHumidity = 12,
		AmbientTemperature = 13
	}

	public enum SensorDelay
	{
		Fastest = 0,
		Game = 1,
		Ui = 2,
		Normal = 3
	}

	public class Sensor : Java.Lang.Object
	{
		public SensorType Type { get; internal set; }
		public float MaximumRange { get; internal set; }
	}

	public class SensorEvent : Java.Lang.Object
	{
		public Sensor Sensor { get; internal set; }
		public IList<float> Values { get; internal set; }
	}

	public interface ISensorEventListener
	{
		void OnSensorChanged(SensorEvent e);
		void OnAccuracyChanged(Sensor sensor, int accuracy);
	}

	/// <summary>Each sensor reports one reading of zeros (three values) when a listener registers.</summary>
	public class SensorManager : Java.Lang.Object
	{
		public Sensor GetDefaultSensor(SensorType type)
		{
			return new Sensor { Type = type, MaximumRange = 100 };
		}

		public bool RegisterListener(ISensorEventListener listener, Sensor sensor, SensorDelay delay)
		{
			Console.WriteLine("SensorManager: listen " + sensor.Type);
			// The one reading is delivered synchronously inside this call, whatever the sensor
			// type; Android sends readings later and keeps sending until unregistered.
			listener.OnSensorChanged(new SensorEvent { Sensor = sensor, Values = new float[3] });
			return true;
		}

		public void UnregisterListener(ISensorEventListener listener)
		{
		}
	}
}
