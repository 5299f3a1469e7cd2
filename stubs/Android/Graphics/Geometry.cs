// Stands in for Mono.Android's Android.Graphics Rect, RectF, PointF, Path and Matrix (Path and Matrix wrap SkiaSharp's).
using SkiaSharp;

namespace Android.Graphics
{
	public class Rect : Java.Lang.Object
	{
		public int Left, Top, Right, Bottom;
		public Rect() { }
		public Rect(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
		public int Width() => Right - Left;
		public int Height() => Bottom - Top;
		internal SKRect Sk => new SKRect(Left, Top, Right, Bottom);
	}

	public class RectF : Java.Lang.Object
	{
		public float Left, Top, Right, Bottom;
		public RectF() { }
		public RectF(float left, float top, float right, float bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
		public RectF(RectF r) : this(r.Left, r.Top, r.Right, r.Bottom) { }
		public float Width() => Right - Left;
		public float Height() => Bottom - Top;
		public bool Contains(float x, float y) => Left < Right && Top < Bottom && x >= Left && x < Right && y >= Top && y < Bottom;
		internal SKRect Sk => new SKRect(Left, Top, Right, Bottom);
	}

	public class PointF : Java.Lang.Object
	{
		public float X, Y;
		public PointF() { }
		public PointF(float x, float y) { X = x; Y = y; }
	}

	public class Path : Java.Lang.Object
	{
		public enum Direction { Cw, Ccw }
		public enum FillType { Winding, EvenOdd, InverseWinding, InverseEvenOdd }

		internal readonly SKPath Sk = new SKPath();
		static SKPathDirection Dir(Direction d) => d == Direction.Cw ? SKPathDirection.Clockwise : SKPathDirection.CounterClockwise;

		public void MoveTo(float x, float y) => Sk.MoveTo(x, y);
		public void LineTo(float x, float y) => Sk.LineTo(x, y);
		public void CubicTo(float x1, float y1, float x2, float y2, float x3, float y3) => Sk.CubicTo(x1, y1, x2, y2, x3, y3);
		public void ArcTo(RectF oval, float startAngle, float sweepAngle) => ArcTo(oval, startAngle, sweepAngle, false);
		public void ArcTo(RectF oval, float startAngle, float sweepAngle, bool forceMoveTo) => Sk.ArcTo(oval.Sk, startAngle, sweepAngle, forceMoveTo);
		public void AddArc(RectF oval, float startAngle, float sweepAngle) => Sk.AddArc(oval.Sk, startAngle, sweepAngle);
		public void AddOval(RectF oval, Direction dir) => Sk.AddOval(oval.Sk, Dir(dir));
		public void AddRect(RectF rect, Direction dir) => Sk.AddRect(rect.Sk, Dir(dir));
		public void AddRoundRect(RectF rect, float rx, float ry, Direction dir) => Sk.AddRoundRect(rect.Sk, rx, ry, Dir(dir));
		public void Close() => Sk.Close();
		public void SetFillType(FillType ft) => Sk.FillType = (SKPathFillType)ft;
	}

	public class Matrix : Java.Lang.Object
	{
		internal SKMatrix Sk = SKMatrix.Identity;
		public bool PostScale(float sx, float sy) { Sk = Sk.PostConcat(SKMatrix.CreateScale(sx, sy)); return true; }
		public bool PostTranslate(float dx, float dy) { Sk = Sk.PostConcat(SKMatrix.CreateTranslation(dx, dy)); return true; }
		public bool PostRotate(float degrees) { Sk = Sk.PostConcat(SKMatrix.CreateRotationDegrees(degrees)); return true; }
	}
}
