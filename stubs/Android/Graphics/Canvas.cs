// Stands in for Mono.Android's Android.Graphics.Canvas: hands each call on to a SkiaSharp SKCanvas.
using SkiaSharp;

namespace Android.Graphics
{
	public class Canvas : Java.Lang.Object
	{
		static readonly SKSamplingOptions Linear = new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.None);

		/// <summary>The SkiaSharp canvas drawn on (for the device stand-in).</summary>
		public SKCanvas SkCanvas { get; }

		/// <summary>
		/// There is no mutability check. Android throws IllegalStateException for an immutable
		/// bitmap, such as one from BitmapFactory here.
		/// </summary>
		public Canvas(Bitmap bitmap) { SkCanvas = new SKCanvas(bitmap.Sk); }
		/// <summary>Draws on an existing SkiaSharp canvas (for the device stand-in).</summary>
		public Canvas(SKCanvas canvas) { SkCanvas = canvas; }

		public DrawFilter DrawFilter { get; set; }

		PaintFlags F(Paint p) => DrawFilter is PaintFlagsDrawFilter f ? (p.Flags & ~f.Clear) | f.Set : p.Flags;
		SKPaint P(Paint p) => p.ForDraw(F(p));

		public int Save() => SkCanvas.Save();
		public void Restore() => SkCanvas.Restore();
		public void Translate(float dx, float dy) => SkCanvas.Translate(dx, dy);
		public void Scale(float sx, float sy) => SkCanvas.Scale(sx, sy);
		public void Rotate(float degrees) => SkCanvas.RotateDegrees(degrees);
		public void Rotate(float degrees, float px, float py) => SkCanvas.RotateDegrees(degrees, px, py);

		public bool ClipRect(RectF rect) => ClipRect(rect.Left, rect.Top, rect.Right, rect.Bottom);
		public bool ClipRect(float left, float top, float right, float bottom)
		{
			SkCanvas.ClipRect(new SKRect(left, top, right, bottom));
			return !SkCanvas.LocalClipBounds.IsEmpty;
		}

		public void DrawColor(Color color) => SkCanvas.DrawColor(new SKColor((uint)color.ToArgb()), SKBlendMode.SrcOver);
		public void DrawRect(RectF rect, Paint paint) => SkCanvas.DrawRect(rect.Sk, P(paint));
		public void DrawRect(float left, float top, float right, float bottom, Paint paint) => SkCanvas.DrawRect(new SKRect(left, top, right, bottom), P(paint));
		public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint) => SkCanvas.DrawLine(startX, startY, stopX, stopY, P(paint));

		/// <summary>Each group of four values (x0, y0, x1, y1) is one line segment.</summary>
		public void DrawLines(float[] pts, Paint paint)
		{
			var sk = P(paint);
			for (int i = 0; i + 3 < pts.Length; i += 4)
				SkCanvas.DrawLine(pts[i], pts[i + 1], pts[i + 2], pts[i + 3], sk);
		}

		public void DrawArc(RectF oval, float startAngle, float sweepAngle, bool useCenter, Paint paint) => SkCanvas.DrawArc(oval.Sk, startAngle, sweepAngle, useCenter, P(paint));
		public void DrawPath(Path path, Paint paint) => SkCanvas.DrawPath(path.Sk, P(paint));

		/// <summary>Draws text with its baseline at y, placed at x by the paint's alignment (left).</summary>
		public void DrawText(string text, float x, float y, Paint paint)
		{
			using var f = paint.Font(F(paint));
			// The paint's text alignment is never read. Android's drawText centres or right-aligns
			// the text at x when the paint asks for that.
			SkCanvas.DrawText(text ?? "", x, y, SKTextAlign.Left, f, P(paint));
		}

		public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint)
		{
			using var img = SKImage.FromBitmap(bitmap.Sk);
			SkCanvas.DrawImage(img, left, top, Linear, paint == null ? null : P(paint));
		}

		public void DrawBitmap(Bitmap bitmap, Matrix matrix, Paint paint)
		{
			SkCanvas.Save();
			SkCanvas.Concat(matrix.Sk);
			DrawBitmap(bitmap, 0, 0, paint);
			SkCanvas.Restore();
		}

		public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint)
		{
			using var img = SKImage.FromBitmap(bitmap.Sk);
			SkCanvas.DrawImage(img, src?.Sk ?? new SKRect(0, 0, bitmap.Width, bitmap.Height), dst.Sk, Linear, paint == null ? null : P(paint));
		}
	}
}
