// Stands in for Mono.Android's Android.Views types the app uses: the view tree, its layout,
// drawing and touch dispatch, and the gesture detectors.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;

namespace Android.Views
{
	public enum ViewStates
	{
		Visible = 0,
		Invisible = 4,
		Gone = 8
	}

	public interface IViewParent
	{
		IViewParent Parent { get; }
	}

	public class View : Java.Lang.Object, IViewParent
	{
		public interface IOnClickListener
		{
			void OnClick(View v);
		}

		public static class MeasureSpec
		{
			public static int MakeMeasureSpec(int size, MeasureSpecMode mode)
			{
				return (size & 0x3fffffff) | (int)mode;
			}
		}

		public class TouchEventArgs : EventArgs
		{
			public TouchEventArgs(bool handled, MotionEvent e)
			{
				Handled = handled;
				Event = e;
			}

			public bool Handled { get; set; }
			public MotionEvent Event { get; private set; }
		}

		/// <summary>Set whenever a view asks to be drawn again; the device stand-in reads it.</summary>
		public static volatile bool WindowDirty = true;

		readonly Dictionary<int, Java.Lang.Object> tags = new Dictionary<int, Java.Lang.Object>();
		ViewStates visibility;
		bool willNotDraw;
		IOnClickListener clickListener;
		internal bool attached;

		public View(Context context)
		{
			Context = context;
			Enabled = true;
			Alpha = 1;
		}

		public View(Context context, IAttributeSet attrs) : this(context)
		{
		}

		public View(Context context, IAttributeSet attrs, int defStyle) : this(context)
		{
		}

		public Context Context { get; private set; }
		public Android.Content.Res.Resources Resources { get { return Context.Resources; } }
		public IViewParent Parent { get; internal set; }
		public int Id { get; set; }
		public Java.Lang.Object Tag { get; set; }
		public bool Enabled { get; set; }
		public bool Clickable { get; set; }
		public bool Pressed { get; set; }
		public float Alpha { get; set; }
		public float Rotation { get; set; }
		public Drawable Background { get; set; }
		public ViewGroup.LayoutParams LayoutParameters { get; set; }
		public int Left { get; private set; }
		public int Top { get; private set; }
		public int Right { get; private set; }
		public int Bottom { get; private set; }
		public int Width { get { return Right - Left; } }
		public int Height { get { return Bottom - Top; } }
		public int MeasuredWidth { get; private set; }
		public int MeasuredHeight { get; private set; }
		public float TranslationX { get; set; }
		public float TranslationY { get; set; }
		/// <summary>
		/// Builds a new Handler on every call, whether or not the view is attached. Android instead
		/// returns the attached window's handler, and null when the view is detached.
		/// </summary>
		public Handler Handler { get { return new Handler(); } }
		public Android.Views.Animations.Animation Animation { get; set; }

		public ViewStates Visibility
		{
			get { return visibility; }
			set {
				if (visibility == value)
					return;
				visibility = value;
				OnVisibilityChanged(this, value);
				Invalidate();
			}
		}

		public event EventHandler Click;
		public event EventHandler<TouchEventArgs> Touch;

		public void SetTag(int key, Java.Lang.Object tag) { tags[key] = tag; }
		public Java.Lang.Object GetTag(int key) { Java.Lang.Object t; tags.TryGetValue(key, out t); return t; }
		public void SetWillNotDraw(bool value) { willNotDraw = value; }
		/// <summary>
		/// The listener and the Click event are held apart here, and PerformClick runs both. In
		/// Xamarin the Click event is itself set through SetOnClickListener, so each replaces the
		/// other.
		/// </summary>
		public void SetOnClickListener(IOnClickListener l) { clickListener = l; Clickable = true; }
		public void SetBackgroundColor(Color color) { Background = new ColorDrawable(color); Invalidate(); }
		/// <summary>
		/// Ignores resId and leaves Background as it was, whereas Android loads that drawable as
		/// the background.
		/// </summary>
		public void SetBackgroundResource(int resId) { Invalidate(); }
		public void SetX(float x) { TranslationX = x - Left; Invalidate(); }
		public void SetY(float y) { TranslationY = y - Top; Invalidate(); }
		public float GetX() { return Left + TranslationX; }
		public float GetY() { return Top + TranslationY; }
		protected void SetMeasuredDimension(int w, int h) { MeasuredWidth = w; MeasuredHeight = h; }

		public virtual void Invalidate()
		{
			WindowDirty = true;
		}

		public bool Post(Action action)
		{
			return Handler.Post(action);
		}

		public bool PostDelayed(Action action, long delayMillis)
		{
			return Handler.PostDelayed(action, delayMillis);
		}

		public void RequestLayout()
		{
			WindowDirty = true;
		}

		public T FindViewById<T>(int id) where T : View
		{
			return FindViewTraversal(id) as T;
		}

		public View FindViewById(int id)
		{
			return FindViewTraversal(id);
		}

		internal virtual View FindViewTraversal(int id)
		{
			return Id == id ? this : null;
		}

		protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			// Stores the raw measure specs, mode bits included, and only while nothing has been
			// measured yet. Android's default stores sizes derived from the specs on every call.
			if (MeasuredWidth == 0 && MeasuredHeight == 0)
				SetMeasuredDimension(widthMeasureSpec, heightMeasureSpec);
		}

		/// <summary>Sets the frame, calls OnSizeChanged when the size changed, then OnLayout.</summary>
		public void Layout(int l, int t, int r, int b)
		{
			int oldW = Width, oldH = Height;
			bool changed = l != Left || t != Top || r != Right || b != Bottom;
			Left = l; Top = t; Right = r; Bottom = b;
			// Android's Layout leaves the measured size alone, but here an unmeasured view takes
			// its frame size.
			if (MeasuredWidth == 0 && MeasuredHeight == 0)
				SetMeasuredDimension(r - l, b - t);
			if (oldW != Width || oldH != Height)
				OnSizeChanged(Width, Height, oldW, oldH);
			OnLayout(changed, l, t, r, b);
			WindowDirty = true;
		}

		protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom)
		{
		}

		protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh)
		{
		}

		protected virtual void OnVisibilityChanged(View changedView, ViewStates visibility)
		{
		}

		protected virtual void OnAttachedToWindow()
		{
		}

		protected virtual void OnDetachedFromWindow()
		{
		}

		protected virtual void OnFinishInflate()
		{
		}

		internal void FinishInflate()
		{
			OnFinishInflate();
		}

		/// <summary>Attaches the view to (or detaches it from) a window: the stand-in's own hook.</summary>
		public void DispatchAttachedPublic(bool attach)
		{
			DispatchAttached(attach);
		}

		internal virtual void DispatchAttached(bool attach)
		{
			if (attached == attach)
				return;
			attached = attach;
			if (attach)
				OnAttachedToWindow();
			else
				OnDetachedFromWindow();
		}

		/// <summary>
		/// Skips an invisible view; saves, translates to Left/Top, draws the background, OnDraw
		/// (unless SetWillNotDraw(true)), then the children, and restores.
		/// </summary>
		public virtual void Draw(Canvas canvas)
		{
			if (Visibility != ViewStates.Visible)
				return;
			canvas.Save();
			canvas.Translate(Left + TranslationX, Top + TranslationY);
			if (Rotation != 0)
				canvas.Rotate(Rotation, Width / 2f, Height / 2f);
			if (Animation != null)
				Animation.ApplyTo(canvas);
			if (Background != null) {
				Background.SetBounds(0, 0, Width, Height);
				Background.Draw(canvas);
			}
			if (!willNotDraw)
				OnDraw(canvas);
			DispatchDraw(canvas);
			canvas.Restore();
		}

		protected virtual void OnDraw(Canvas canvas)
		{
		}

		protected virtual void DispatchDraw(Canvas canvas)
		{
		}

		public virtual bool DispatchTouchEvent(MotionEvent e)
		{
			if (Touch != null && Enabled) {
				TouchEventArgs args = new TouchEventArgs(true, e);
				Touch(this, args);
				if (args.Handled)
					return true;
			}
			return OnTouchEvent(e);
		}

		/// <summary>A clickable view takes the touch, and a click fires on an Up inside it.</summary>
		public virtual bool OnTouchEvent(MotionEvent e)
		{
			bool clickable = Clickable || Click != null || clickListener != null;
			if (!clickable || !Enabled)
				return clickable;
			MotionEventActions action = e.Action & MotionEventActions.Mask;
			if (action == MotionEventActions.Down)
				Pressed = true;
			else if (action == MotionEventActions.Up || action == MotionEventActions.Cancel) {
				bool inside = e.GetX() >= 0 && e.GetY() >= 0 && e.GetX() < Width && e.GetY() < Height;
				if (Pressed && action == MotionEventActions.Up && inside)
					PerformClick();
				Pressed = false;
			}
			return true;
		}

		public bool PerformClick()
		{
			if (clickListener != null)
				clickListener.OnClick(this);
			if (Click != null)
				Click(this, EventArgs.Empty);
			return clickListener != null || Click != null;
		}
	}

	public class ViewGroup : View
	{
		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1;
			public const int WrapContent = -2;

			public LayoutParams(int width, int height)
			{
				Width = width;
				Height = height;
			}

			public int Width { get; set; }
			public int Height { get; set; }
		}

		public class ChildViewAddedEventArgs : EventArgs
		{
			public View Child { get; set; }
		}

		readonly List<View> children = new List<View>();
		public event EventHandler<ChildViewAddedEventArgs> ChildViewAdded;

		public ViewGroup(Context context) : base(context)
		{
			SetWillNotDraw(true);
		}

		public ViewGroup(Context context, IAttributeSet attrs) : this(context)
		{
		}

		public int ChildCount { get { return children.Count; } }

		public View GetChildAt(int index)
		{
			return index >= 0 && index < children.Count ? children[index] : null;
		}

		public int IndexOfChild(View child)
		{
			return children.IndexOf(child);
		}

		/// <summary>
		/// Ignores the flag, and this stub never clips any child's drawing. Android clips children
		/// to the group's bounds by default.
		/// </summary>
		public void SetClipChildren(bool clip)
		{
		}

		public void AddView(View child)
		{
			AddView(child, -1);
		}

		public void AddView(View child, int index)
		{
			// Android throws Java.Lang.IllegalStateException here, not InvalidOperationException.
			if (child.Parent != null)
				throw new InvalidOperationException("The specified child already has a parent.");
			if (index < 0 || index > children.Count)
				index = children.Count;
			children.Insert(index, child);
			child.Parent = this;
			if (attached)
				child.DispatchAttached(true);
			if (ChildViewAdded != null)
				ChildViewAdded(this, new ChildViewAddedEventArgs { Child = child });
			RequestLayout();
		}

		public void AddView(View child, LayoutParams layoutParams)
		{
			child.LayoutParameters = layoutParams;
			AddView(child);
		}

		public void RemoveView(View child)
		{
			if (!children.Remove(child))
				return;
			child.Parent = null;
			child.DispatchAttached(false);
			RequestLayout();
		}

		public void RemoveAllViews()
		{
			foreach (View child in children.ToArray())
				RemoveView(child);
		}

		internal override void DispatchAttached(bool attach)
		{
			base.DispatchAttached(attach);
			foreach (View child in children.ToArray())
				child.DispatchAttached(attach);
		}

		internal override View FindViewTraversal(int id)
		{
			if (Id == id)
				return this;
			foreach (View child in children.ToArray()) {
				View found = child.FindViewTraversal(id);
				if (found != null)
					return found;
			}
			return null;
		}

		protected override void DispatchDraw(Canvas canvas)
		{
			foreach (View child in children.ToArray())
				child.Draw(canvas);
		}

		/// <summary>Fills the group: each child takes the whole frame.</summary>
		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			// Android's ViewGroup.OnLayout is abstract. This stub instead gives every subclass
			// without its own layout a full-frame child layout.
			foreach (View child in children.ToArray())
				child.Layout(0, 0, r - l, b - t);
		}

		/// <summary>
		/// Asks OnInterceptTouchEvent; if it does not intercept, offers the event to the topmost
		/// visible child under the point (the one that took the Down keeps the gesture), in that
		/// child's coordinates; unhandled events go to its own OnTouchEvent.
		/// </summary>
		View touchTarget;

		public override bool DispatchTouchEvent(MotionEvent e)
		{
			MotionEventActions action = e.Action & MotionEventActions.Mask;
			if (action == MotionEventActions.Down)
				touchTarget = null;
			if (OnInterceptTouchEvent(e)) {
				if (touchTarget != null) {
					MotionEvent cancel = MotionEvent.Obtain(e);
					cancel.Action = MotionEventActions.Cancel;
					OffsetAndDispatch(touchTarget, cancel);
					touchTarget = null;
				}
				return base.DispatchTouchEvent(e);
			}
			if (touchTarget == null && action == MotionEventActions.Down) {
				for (int i = children.Count - 1; i >= 0; i--) {
					View child = children[i];
					float x = e.GetX() - child.Left - child.TranslationX, y = e.GetY() - child.Top - child.TranslationY;
					if (child.Visibility == ViewStates.Visible && x >= 0 && y >= 0 && x < child.Width && y < child.Height
						&& OffsetAndDispatch(child, e)) {
						touchTarget = child;
						return true;
					}
				}
			} else if (touchTarget != null) {
				bool handled = OffsetAndDispatch(touchTarget, e);
				if (action == MotionEventActions.Up || action == MotionEventActions.Cancel)
					touchTarget = null;
				return handled;
			}
			return base.DispatchTouchEvent(e);
		}

		static bool OffsetAndDispatch(View child, MotionEvent e)
		{
			MotionEvent copy = MotionEvent.Obtain(e);
			copy.OffsetLocation(-child.Left - child.TranslationX, -child.Top - child.TranslationY);
			return child.DispatchTouchEvent(copy);
		}

		public virtual bool OnInterceptTouchEvent(MotionEvent ev)
		{
			return false;
		}
	}

	[Flags]
	public enum GravityFlags
	{
		NoGravity = 0,
		Left = 3,
		Right = 5,
		Top = 48,
		Bottom = 80,
		CenterVertical = 16,
		CenterHorizontal = 1,
		Center = 17
	}

	public enum MeasureSpecMode
	{
		Unspecified = 0,
		Exactly = 1073741824,
		AtMost = -2147483648
	}

	[Flags]
	public enum MotionEventActions
	{
		Down = 0,
		Up = 1,
		Move = 2,
		Cancel = 3,
		Outside = 4,
		PointerDown = 5,
		PointerUp = 6,
		Mask = 255,
		PointerIndexMask = 0xff00,
		PointerIndexShift = 8
	}

	[Flags]
	public enum MetaKeyStates
	{
		None = 0
	}

	/// <summary>A touch with one entry per pointer down: id, x and y in the receiving view's coordinates.</summary>
	public class MotionEvent : Java.Lang.Object
	{
		int[] ids;
		float[] xs, ys;

		MotionEvent(MotionEventActions action, int[] ids, float[] xs, float[] ys, long downTime, long eventTime)
		{
			Action = action;
			this.ids = ids;
			this.xs = xs;
			this.ys = ys;
			DownTime = downTime;
			EventTime = eventTime;
		}

		public MotionEventActions Action { get; set; }
		public long DownTime { get; private set; }
		public long EventTime { get; private set; }
		public int PointerCount { get { return ids.Length; } }
		public int ActionIndex { get { return ((int)Action & (int)MotionEventActions.PointerIndexMask) >> 8; } }

		public static MotionEvent Obtain(MotionEvent other)
		{
			return new MotionEvent(other.Action, (int[])other.ids.Clone(), (float[])other.xs.Clone(), (float[])other.ys.Clone(), other.DownTime, other.EventTime);
		}

		public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, MetaKeyStates metaState)
		{
			return new MotionEvent(action, new[] { 0 }, new[] { x }, new[] { y }, downTime, eventTime);
		}

		/// <summary>An event with several pointers; actionIndex is the pointer that went down or up.</summary>
		public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, int actionIndex, int[] ids, float[] xs, float[] ys)
		{
			return new MotionEvent((MotionEventActions)((int)action | (actionIndex << 8)), ids, xs, ys, downTime, eventTime);
		}

		public float GetX() { return xs[0]; }
		public float GetY() { return ys[0]; }
		public float GetX(int pointerIndex) { return xs[pointerIndex]; }
		public float GetY(int pointerIndex) { return ys[pointerIndex]; }
		public int GetPointerId(int pointerIndex) { return ids[pointerIndex]; }
		public int FindPointerIndex(int pointerId) { return Array.IndexOf(ids, pointerId); }

		public void OffsetLocation(float dx, float dy)
		{
			for (int i = 0; i < xs.Length; i++) {
				xs[i] += dx;
				ys[i] += dy;
			}
		}

		/// <summary>
		/// Does nothing, whereas Android returns the event to its pool.
		/// </summary>
		public void Recycle()
		{
		}
	}

	public enum Keycode
	{
		Back = 4
	}

	public enum KeyEventActions
	{
		Down = 0,
		Up = 1
	}

	public class KeyEvent : Java.Lang.Object
	{
		public KeyEvent(KeyEventActions action, Keycode code)
		{
			Action = action;
			KeyCode = code;
		}

		public KeyEventActions Action { get; private set; }
		public Keycode KeyCode { get; private set; }
	}

	/// <summary>Makes views from Resources/layout/NAME.xml.</summary>
	public class LayoutInflater : Java.Lang.Object
	{
		readonly Context context;

		public LayoutInflater(Context context)
		{
			this.context = context;
		}

		public static LayoutInflater From(Context context)
		{
			return new LayoutInflater(context);
		}

		public View Inflate(int resource, ViewGroup root)
		{
			return Inflate(resource, root, root != null);
		}

		public View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			View view = Android.Content.Res.LayoutReader.Inflate(context, resource, root, attachToRoot);
			return attachToRoot && root != null ? root : view;
		}
	}

	public interface IWindowManager
	{
		Display DefaultDisplay { get; }
	}

	public class Display : Java.Lang.Object
	{
		public int Width { get { return Android.Content.Res.Resources.ScreenWidth; } }
		public int Height { get { return Android.Content.Res.Resources.ScreenHeight; } }

		public void GetMetrics(DisplayMetrics metrics)
		{
			metrics.WidthPixels = Width;
			metrics.HeightPixels = Height;
			// Density is fixed at 1 and only the pixel sizes are set. Android reports the real
			// screen density.
			metrics.Density = 1;
		}
	}

	/// <summary>Detects a down, a scroll with the distance since the last move, a single tap up and a fling.</summary>
	public class GestureDetector : Java.Lang.Object
	{
		public interface IOnGestureListener
		{
			bool OnDown(MotionEvent e);
			bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
			bool OnSingleTapUp(MotionEvent e);
			bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
		}

		public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener
		{
			public virtual bool OnDown(MotionEvent e) { return false; }
			public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY) { return false; }
			public virtual bool OnSingleTapUp(MotionEvent e) { return false; }
			public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) { return false; }
		}

		/// <summary>
		/// A fixed 8 pixels. Android takes the touch slop from ViewConfiguration for the context,
		/// which this constructor ignores.
		/// </summary>
		const float TouchSlop = 8;
		readonly IOnGestureListener listener;
		MotionEvent down, last;
		bool scrolling;

		public GestureDetector(Context context, IOnGestureListener listener)
		{
			this.listener = listener;
		}

		public bool OnTouchEvent(MotionEvent e)
		{
			switch (e.Action & MotionEventActions.Mask) {
			case MotionEventActions.Down:
				down = MotionEvent.Obtain(e);
				last = down;
				scrolling = false;
				return listener.OnDown(e);
			case MotionEventActions.Move:
				if (down == null || e.PointerCount > 1)
					return false;
				if (!scrolling && Math.Abs(e.GetX() - down.GetX()) < TouchSlop && Math.Abs(e.GetY() - down.GetY()) < TouchSlop)
					return false;
				scrolling = true;
				float dx = last.GetX() - e.GetX(), dy = last.GetY() - e.GetY();
				last = MotionEvent.Obtain(e);
				return listener.OnScroll(down, e, dx, dy);
			case MotionEventActions.Up:
				if (down == null)
					return false;
				bool handled;
				if (!scrolling)
					handled = listener.OnSingleTapUp(e);
				else {
					// Velocity comes from the last move alone, and OnFling fires on every Up after
					// a scroll, however slow. Android tracks velocity across moves and flings only
					// above a minimum speed.
					float seconds = Math.Max(1, e.EventTime - last.EventTime) / 1000f;
					handled = listener.OnFling(down, e, (e.GetX() - last.GetX()) / seconds, (e.GetY() - last.GetY()) / seconds);
				}
				down = null;
				return handled;
			case MotionEventActions.PointerDown:
			case MotionEventActions.Cancel:
				down = null;
				break;
			}
			return false;
		}
	}

	/// <summary>Two pointers: begin, scale with ScaleFactor = span / previous span about the focus, end.</summary>
	public class ScaleGestureDetector : Java.Lang.Object
	{
		public interface IOnScaleGestureListener
		{
			bool OnScaleBegin(ScaleGestureDetector detector);
			bool OnScale(ScaleGestureDetector detector);
			void OnScaleEnd(ScaleGestureDetector detector);
		}

		public class SimpleOnScaleGestureListener : Java.Lang.Object, IOnScaleGestureListener
		{
			public virtual bool OnScaleBegin(ScaleGestureDetector detector) { return true; }
			public virtual bool OnScale(ScaleGestureDetector detector) { return false; }
			public virtual void OnScaleEnd(ScaleGestureDetector detector) { }
		}

		readonly IOnScaleGestureListener listener;
		float previousSpan, currentSpan;
		bool inProgress;

		public ScaleGestureDetector(Context context, IOnScaleGestureListener listener)
		{
			this.listener = listener;
		}

		public float FocusX { get; private set; }
		public float FocusY { get; private set; }
		public float ScaleFactor { get { return previousSpan > 0 ? currentSpan / previousSpan : 1; } }

		public bool OnTouchEvent(MotionEvent e)
		{
			MotionEventActions action = e.Action & MotionEventActions.Mask;
			bool ending = action == MotionEventActions.PointerUp || action == MotionEventActions.Up || action == MotionEventActions.Cancel;
			if (inProgress && (ending || e.PointerCount < 2)) {
				listener.OnScaleEnd(this);
				inProgress = false;
				return true;
			}
			if (e.PointerCount < 2 || ending)
				return false;
			// Uses only the first two pointers, whereas Android's focus and span average over
			// every pointer that is down.
			FocusX = (e.GetX(0) + e.GetX(1)) / 2;
			FocusY = (e.GetY(0) + e.GetY(1)) / 2;
			float span = (float)Math.Sqrt(Math.Pow(e.GetX(0) - e.GetX(1), 2) + Math.Pow(e.GetY(0) - e.GetY(1), 2));
			if (!inProgress) {
				previousSpan = currentSpan = span;
				inProgress = listener.OnScaleBegin(this);
				return true;
			}
			currentSpan = span;
			if (listener.OnScale(this))
				previousSpan = currentSpan;
			return true;
		}
	}
}

namespace Android.Views.Animations
{
	public abstract class Animation : Java.Lang.Object
	{
		public bool FillAfter { get; set; }
		internal abstract void ApplyTo(Canvas canvas);
	}

	/// <summary>Holds the end of the rotation (the app only uses equal start and end angles).</summary>
	public class RotateAnimation : Animation
	{
		readonly float toDegrees, pivotX, pivotY;

		public RotateAnimation(float fromDegrees, float toDegrees, float pivotX, float pivotY)
		{
			this.toDegrees = toDegrees;
			this.pivotX = pivotX;
			this.pivotY = pivotY;
		}

		internal override void ApplyTo(Canvas canvas)
		{
			// There is no duration or interpolation: with FillAfter the end angle is applied at
			// once, and without it nothing is rotated. Android instead animates from the start
			// angle.
			if (FillAfter)
				canvas.Rotate(toDegrees, pivotX, pivotY);
		}
	}
}
