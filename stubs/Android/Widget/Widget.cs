// Stands in for Mono.Android's Android.Widget types the app uses: text views, buttons, layouts,
// list views and their adapters, and toasts.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public enum Orientation
	{
		Horizontal = 0,
		Vertical = 1
	}

	public enum TranscriptMode
	{
		Disabled = 0,
		Normal = 1,
		AlwaysScroll = 2
	}

	public enum ToastLength
	{
		Short = 0,
		Long = 1
	}

	/// <summary>Draws its text, one line per line of text, at its text size and colour.</summary>
	public class TextView : View
	{
		string text = "";

		public TextView(Context context) : base(context)
		{
			TextSize = 18;
			CurrentTextColor = Color.Black;
		}

		public TextView(Context context, IAttributeSet attrs) : this(context)
		{
			if (attrs != null) {
				string t = attrs.GetAttributeValue(null, "text");
				if (t != null)
					Text = Android.Content.Res.Resources.ResolveText(t);
			}
		}

		public TextView(Context context, IAttributeSet attrs, int defStyle) : this(context, attrs)
		{
		}

		public virtual string Text
		{
			get { return text; }
			set { text = value ?? ""; Invalidate(); }
		}

		public float TextSize { get; set; }
		public int MaxWidth { get; private set; }
		public PaintFlags PaintFlags { get; set; }
		/// <summary>
		/// Android derives the baseline from font metrics and padding, but here it is simply the
		/// text size.
		/// </summary>
		public int Baseline { get { return (int)TextSize; } }
		public void SetMaxWidth(int maxpixels) { MaxWidth = maxpixels; }
		public Color CurrentTextColor { get; private set; }
		public GravityFlags Gravity { get; set; }
		public Typeface Typeface { get; set; }

		public void SetTextColor(Color color)
		{
			CurrentTextColor = color;
			Invalidate();
		}

		public void SetTextColor(Android.Content.Res.ColorStateList colors)
		{
			// Only DefaultColor is used, so state colours such as pressed or disabled never show,
			// unlike Android.
			SetTextColor(new Color(colors.DefaultColor));
		}

		protected override void OnDraw(Canvas canvas)
		{
			if (string.IsNullOrEmpty(Text))
				return;
			using (Paint paint = new Paint()) {
				paint.AntiAlias = true;
				paint.Color = CurrentTextColor;
				paint.TextSize = TextSize;
				if (Typeface != null)
					paint.SetTypeface(Typeface);
				string[] lines = Text.Split('\n');
				float lineHeight = TextSize * 1.2f;
				float y = (Gravity & GravityFlags.CenterVertical) == GravityFlags.CenterVertical
					? (Height - lineHeight * lines.Length) / 2 : 0;
				foreach (string line in lines) {
					float x = (Gravity & GravityFlags.CenterHorizontal) == GravityFlags.CenterHorizontal
						? (Width - paint.MeasureText(line)) / 2 : 4;
					canvas.DrawText(line, x, y + TextSize, paint);
					y += lineHeight;
				}
			}
		}
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context)
		{
			Clickable = true;
			Gravity = GravityFlags.Center;
		}

		public Button(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Clickable = true;
			Gravity = GravityFlags.Center;
		}

		protected override void OnDraw(Canvas canvas)
		{
			using (Paint paint = new Paint()) {
				paint.Color = Enabled ? new Color(0xDD, 0xDD, 0xDD) : new Color(0xAA, 0xAA, 0xAA);
				canvas.DrawRect(2, 2, Width - 2, Height - 2, paint);
			}
			base.OnDraw(canvas);
		}
	}

	/// <summary>The focused text field takes what the device stand-in types.</summary>
	public class EditText : TextView
	{
		public static EditText Focused;

		public EditText(Context context) : base(context)
		{
			Focused = this;
			Clickable = true;
		}

		public EditText(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Focused = this;
			Clickable = true;
		}

		public override bool OnTouchEvent(MotionEvent e)
		{
			Focused = this;
			return base.OnTouchEvent(e);
		}
	}

	/// <summary>Places children from AbsoluteLayout.LayoutParams (x, y, width, height).</summary>
	public class AbsoluteLayout : ViewGroup
	{
		public new class LayoutParams : ViewGroup.LayoutParams
		{
			public LayoutParams(int width, int height, int x, int y) : base(width, height)
			{
				X = x;
				Y = y;
			}

			public int X { get; set; }
			public int Y { get; set; }
		}

		public AbsoluteLayout(Context context) : base(context)
		{
		}

		public AbsoluteLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			for (int i = 0; i < ChildCount; i++) {
				View child = GetChildAt(i);
				LayoutParams p = child.LayoutParameters as LayoutParams;
				if (p == null) {
					child.Layout(0, 0, r - l, b - t);
					continue;
				}
				// A negative size, whether MatchParent or WrapContent, fills to the layout's far
				// edge here. Android measures wrap_content children instead.
				int w = p.Width < 0 ? r - l - p.X : p.Width, h = p.Height < 0 ? b - t - p.Y : p.Height;
				child.Layout(p.X, p.Y, p.X + w, p.Y + h);
			}
		}
	}

	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context)
		{
		}

		public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}

	/// <summary>
	/// No layout rules are read, and every child fills the whole frame, as in FrameLayout above,
	/// unlike Android.
	/// </summary>
	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context) : base(context)
		{
		}

		public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}

	/// <summary>Stacks its children by orientation; weights share what is left.</summary>
	public class LinearLayout : ViewGroup
	{
		public new class LayoutParams : ViewGroup.LayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height)
			{
			}

			public LayoutParams(int width, int height, float weight) : base(width, height)
			{
				Weight = weight;
			}

			public float Weight { get; set; }
		}

		public LinearLayout(Context context) : base(context)
		{
		}

		public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			if (attrs != null && attrs.GetAttributeValue(null, "orientation") == "vertical")
				Orientation = Orientation.Vertical;
			string gravity = attrs == null ? null : attrs.GetAttributeValue(null, "gravity");
			if (gravity != null)
				foreach (string g in gravity.Split('|'))
					Gravity |= g == "center" ? GravityFlags.Center : g == "center_horizontal" ? GravityFlags.CenterHorizontal : g == "center_vertical" ? GravityFlags.CenterVertical : 0;
		}

		public Orientation Orientation { get; set; }
		public GravityFlags Gravity { get; set; }

		/// <summary>The size a child asks for along an axis: fixed, the parent's, or its own wish.</summary>
		internal static int Wanted(View child, int size, int parentSize, bool horizontal)
		{
			if (size >= 0)
				return size;
			if (size == ViewGroup.LayoutParams.MatchParent)
				return parentSize;
			TextView text = child as TextView;
			if (text != null) {
				using (Paint paint = new Paint { TextSize = text.TextSize })
					return horizontal ? (int)paint.MeasureText(text.Text) + 8 : (int)(text.TextSize * 1.2f * text.Text.Split('\n').Length) + 8;
			}
			return horizontal ? 0 : 48;
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			bool horizontal = Orientation == Orientation.Horizontal;
			int along = horizontal ? r - l : b - t, across = horizontal ? b - t : r - l;
			int used = 0;
			float weights = 0;
			// A child added without parameters gets Android's defaults: a vertical layout fills across.
			ViewGroup.LayoutParams defaults = new LayoutParams(horizontal ? ViewGroup.LayoutParams.WrapContent : ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			List<View> shown = new List<View>();
			for (int i = 0; i < ChildCount; i++) {
				View child = GetChildAt(i);
				if (child.Visibility == ViewStates.Gone)
					continue;
				shown.Add(child);
				ViewGroup.LayoutParams p = child.LayoutParameters ?? defaults;
				LayoutParams lp = p as LayoutParams;
				if (lp != null && lp.Weight > 0)
					weights += lp.Weight;
				else
					used += Wanted(child, horizontal ? p.Width : p.Height, along, horizontal);
			}
			GravityFlags alongCenter = horizontal ? GravityFlags.CenterHorizontal : GravityFlags.CenterVertical;
			GravityFlags acrossCenter = horizontal ? GravityFlags.CenterVertical : GravityFlags.CenterHorizontal;
			int pos = weights == 0 && (Gravity & alongCenter) == alongCenter ? (along - used) / 2 : 0;
			foreach (View child in shown) {
				ViewGroup.LayoutParams p = child.LayoutParameters ?? defaults;
				LayoutParams lp = p as LayoutParams;
				int size = lp != null && lp.Weight > 0 ? (int)(Math.Max(0, along - used) * lp.Weight / weights)
					: Wanted(child, horizontal ? p.Width : p.Height, along, horizontal);
				int cross = Math.Min(across, Wanted(child, horizontal ? p.Height : p.Width, across, !horizontal));
				if (cross <= 0)
					cross = across;
				int off = (Gravity & acrossCenter) == acrossCenter ? (across - cross) / 2 : 0;
				if (horizontal)
					child.Layout(pos, off, pos + size, off + cross);
				else
					child.Layout(off, pos, off + cross, pos + size);
				pos += size;
			}
		}
	}

	public interface IListAdapter
	{
		int Count { get; }
		View GetView(int position, View convertView, ViewGroup parent);
		event EventHandler DataSetChanged;
	}

	public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
	{
		public event EventHandler DataSetChanged;
		public abstract int Count { get; }
		public abstract long GetItemId(int position);
		public abstract View GetView(int position, View convertView, ViewGroup parent);
		public virtual bool AreAllItemsEnabled() { return true; }
		public virtual bool IsEnabled(int position) { return true; }

		public void NotifyDataSetChanged()
		{
			if (DataSetChanged != null)
				DataSetChanged(this, EventArgs.Empty);
		}
	}

	public abstract class BaseAdapter<T> : BaseAdapter
	{
		public abstract T this[int position] { get; }
	}

	/// <summary>Shows one row per adapter item, stacked from the top.</summary>
	public class ListView : ViewGroup
	{
		IListAdapter adapter;
		readonly List<View> rows = new List<View>();

		public ListView(Context context) : base(context)
		{
		}

		public ListView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public TranscriptMode TranscriptMode { get; set; }

		public IListAdapter Adapter
		{
			get { return adapter; }
			set {
				if (adapter != null)
					adapter.DataSetChanged -= OnDataSetChanged;
				adapter = value;
				if (adapter != null)
					adapter.DataSetChanged += OnDataSetChanged;
				Populate();
			}
		}

		void OnDataSetChanged(object sender, EventArgs e)
		{
			Populate();
		}

		void Populate()
		{
			RemoveAllViews();
			int count = adapter == null ? 0 : adapter.Count;
			for (int i = 0; i < count; i++) {
				View row = adapter.GetView(i, i < rows.Count ? rows[i] : null, this);
				if (i < rows.Count)
					rows[i] = row;
				else
					rows.Add(row);
				if (row.Parent != null)
					((ViewGroup)row.Parent).RemoveView(row);
				AddView(row);
			}
			if (Width > 0)
				OnLayout(true, Left, Top, Right, Bottom);
			Invalidate();
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			int y = 0;
			for (int i = 0; i < ChildCount; i++) {
				View row = GetChildAt(i);
				// Every item gets a row, each 56 pixels tall unless its own height is set, with no
				// scrolling and no recycling of rows off screen, and TranscriptMode is ignored.
				// Android creates only the rows in view.
				int h = row.LayoutParameters != null && row.LayoutParameters.Height > 0 ? row.LayoutParameters.Height : 56;
				row.Layout(0, y, r - l, y + h);
				y += h;
			}
		}
	}

	/// <summary>
	/// Takes no adapter and lays children out as a plain ViewGroup, with no columns.
	/// </summary>
	public class GridView : ViewGroup
	{
		public GridView(Context context) : base(context)
		{
		}

		public GridView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}

	public class Toast : Java.Lang.Object
	{
		string text;

		public static Toast MakeText(Context context, string text, ToastLength duration)
		{
			// Context and duration are ignored, and Show writes to the console instead of drawing
			// a toast.
			return new Toast { text = text };
		}

		public void Show()
		{
			Console.WriteLine("Toast: " + text);
		}
	}
}
