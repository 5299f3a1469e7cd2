// Stands in for Mono.Android's Android.Graphics Bitmap, BitmapFactory and NinePatch (wrapping SkiaSharp's SKBitmap).
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
	public class Bitmap : Java.Lang.Object
	{
		public enum Config { Argb8888 }

		internal SKBitmap Sk;
		internal Bitmap(SKBitmap sk) { Sk = sk; }

		public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(new SKBitmap(new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Premul)));

		public int Width => Sk?.Width ?? 0;
		public int Height => Sk?.Height ?? 0;
		public bool IsRecycled => Sk == null;
		public void Recycle() { Sk?.Dispose(); Sk = null; }
		public int GetPixel(int x, int y) => (int)(uint)Sk.GetPixel(x, y);

		/// <summary>Writes the bitmap to a PNG file (for the device stand-in).</summary>
		public void SavePng(string file)
		{
			using var data = Sk.Encode(SKEncodedImageFormat.Png, 100);
			using var fs = File.Create(file);
			data.SaveTo(fs);
		}
	}

	public static class BitmapFactory
	{
		public class Options : Java.Lang.Object
		{
			public bool InJustDecodeBounds;
			public int InSampleSize;
			public int OutWidth, OutHeight;
		}

		public static Bitmap DecodeFile(string pathName) => DecodeFile(pathName, null);

		/// <summary>Decodes an image file; null when it is missing or not an image. InJustDecodeBounds only fills
		/// OutWidth/OutHeight with the file's size; InSampleSize (rounded down to a power of two) shrinks each side by that factor.</summary>
		public static Bitmap DecodeFile(string pathName, Options opts)
		{
			if (opts != null) { opts.OutWidth = opts.OutHeight = -1; }
			using var codec = File.Exists(pathName) ? SKCodec.Create(pathName) : null;
			if (codec == null) return null;
			int w = codec.Info.Width, h = codec.Info.Height, sample = 1;
			if (opts != null)
			{
				while (sample * 2 <= opts.InSampleSize) sample *= 2;
				if (opts.InJustDecodeBounds) { opts.OutWidth = w; opts.OutHeight = h; return null; }
				opts.OutWidth = Math.Max(1, w / sample); opts.OutHeight = Math.Max(1, h / sample);
			}
			var bmp = SKBitmap.Decode(codec, codec.Info.WithColorType(SKColorType.Rgba8888).WithAlphaType(SKAlphaType.Premul));
			if (bmp == null) return null;
			if (sample > 1)
			{
				var small = bmp.Resize(new SKImageInfo(Math.Max(1, w / sample), Math.Max(1, h / sample), SKColorType.Rgba8888, SKAlphaType.Premul), new SKSamplingOptions(SKFilterMode.Linear));
				bmp.Dispose();
				bmp = small;
			}
			bmp.SetImmutable();
			return new Bitmap(bmp);
		}
	}

	/// <summary>A bitmap with a compiled nine-patch chunk: the first stretch span of each axis stretches,
	/// the rest keeps its size.</summary>
	public class NinePatch : Java.Lang.Object
	{
		readonly Bitmap bitmap;
		readonly SKRectI center;

		public NinePatch(Bitmap bitmap, byte[] chunk)
		{
			this.bitmap = bitmap;
			// Chunk: 4 count bytes (deserialized flag, x divs, y divs, colors), 28 header bytes, then the x and y divs as ints.
			int nx = chunk[1], ny = chunk[2];
			int Div(int i) => BitConverter.ToInt32(chunk, 32 + 4 * i);
			center = nx >= 2 && ny >= 2 ? new SKRectI(Div(0), Div(nx), Div(1), Div(nx + 1)) : new SKRectI(0, 0, bitmap.Width, bitmap.Height);
		}

		public void Draw(Canvas canvas, RectF location)
		{
			using var img = SKImage.FromBitmap(bitmap.Sk);
			canvas.SkCanvas.DrawImageNinePatch(img, center, location.Sk, SKFilterMode.Linear);
		}
	}
}
