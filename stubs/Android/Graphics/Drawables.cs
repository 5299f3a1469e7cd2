// Stands in for Mono.Android's Android.Graphics.Drawables: a drawable with bounds, and a colour fill.
namespace Android.Graphics.Drawables
{
	public abstract class Drawable : Java.Lang.Object
	{
		public Rect Bounds { get; } = new Rect();
		public void SetBounds(int left, int top, int right, int bottom) { Bounds.Left = left; Bounds.Top = top; Bounds.Right = right; Bounds.Bottom = bottom; }
		public abstract void Draw(Canvas canvas);
		public int Level { get; private set; }
		/// <summary>Keeps the level; true when the drawable changed its look for it.</summary>
		public bool SetLevel(int level) { if (Level == level) return false; Level = level; return OnLevelChange(level); }
		protected virtual bool OnLevelChange(int level) => false;
	}

	public class ColorDrawable : Drawable
	{
		public ColorDrawable(Color color) { Color = color; }
		public Color Color { get; set; }
		public override void Draw(Canvas canvas)
		{
			using var p = new Paint { Color = Color };
			canvas.DrawRect(Bounds.Left, Bounds.Top, Bounds.Right, Bounds.Bottom, p);
		}
	}
}

namespace Android.Graphics.Drawables.Shapes { internal static class _Ns { } }
