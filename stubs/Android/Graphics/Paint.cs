// Stands in for Mono.Android's Android.Graphics Paint, PaintFlags, draw filters, shaders and Typeface (handed on to SkiaSharp).
using System;
using SkiaSharp;

namespace Android.Graphics
{
	[Flags]
	public enum PaintFlags { AntiAlias = 1, FakeBoldText = 32 }

	public class Paint : Java.Lang.Object
	{
		public enum Style { Fill, Stroke, FillAndStroke }
		public enum Cap { Butt, Round, Square }
		public enum Join { Miter, Round, Bevel }

		internal readonly SKPaint Sk;
		Typeface typeface;

		public Paint() : this((PaintFlags)0) { }
		public Paint(PaintFlags flags) { Sk = new SKPaint { Color = SKColors.Black }; Flags = flags; }
		public Paint(Paint p)
		{
			Sk = p.Sk.Clone();
			typeface = p.typeface;
			TextSize = p.TextSize; TextScaleX = p.TextScaleX; Flags = p.Flags;
		}

		public PaintFlags Flags { get; set; }
		public bool AntiAlias
		{
			get => (Flags & PaintFlags.AntiAlias) != 0;
			set => Flags = value ? Flags | PaintFlags.AntiAlias : Flags & ~PaintFlags.AntiAlias;
		}
		public bool FakeBoldText
		{
			get => (Flags & PaintFlags.FakeBoldText) != 0;
			set => Flags = value ? Flags | PaintFlags.FakeBoldText : Flags & ~PaintFlags.FakeBoldText;
		}
		public Color Color { get => new Color((int)(uint)Sk.Color); set => Sk.Color = new SKColor((uint)value.ToArgb()); }
		public float StrokeWidth { get => Sk.StrokeWidth; set => Sk.StrokeWidth = value; }
		public Cap StrokeCap { get => (Cap)Sk.StrokeCap; set => Sk.StrokeCap = (SKStrokeCap)value; }
		public Join StrokeJoin { get => (Join)Sk.StrokeJoin; set => Sk.StrokeJoin = (SKStrokeJoin)value; }
		public float TextSize { get; set; } = 12;
		public float TextScaleX { get; set; } = 1;

		public void SetStyle(Style style) => Sk.Style = style == Style.Fill ? SKPaintStyle.Fill : style == Style.Stroke ? SKPaintStyle.Stroke : SKPaintStyle.StrokeAndFill;
		public void SetARGB(int a, int r, int g, int b) => Color = Color.Argb(a, r, g, b);
		public Typeface SetTypeface(Typeface tf) { typeface = tf; return tf; }
		public Shader SetShader(Shader s) { Sk.Shader = s?.Sk; return s; }

		internal SKFont Font() => Font(Flags);
		internal SKFont Font(PaintFlags flags) => new SKFont(typeface?.Sk ?? Typeface.DefaultSk, TextSize, TextScaleX)
		{ Embolden = (flags & PaintFlags.FakeBoldText) != 0, Edging = (flags & PaintFlags.AntiAlias) != 0 ? SKFontEdging.Antialias : SKFontEdging.Alias, Subpixel = true };

		/// <summary>The advance width of the text.</summary>
		public float MeasureText(string text) { using var f = Font(); return f.MeasureText(text ?? ""); }

		/// <summary>The smallest integer box holding the drawn pixels of text[start..end), relative to (0, baseline).</summary>
		public void GetTextBounds(string text, int start, int end, Rect bounds)
		{
			using var f = Font();
			f.MeasureText(text.Substring(start, end - start), out SKRect r);
			bounds.Left = (int)Math.Floor(r.Left); bounds.Top = (int)Math.Floor(r.Top);
			bounds.Right = (int)Math.Ceiling(r.Right); bounds.Bottom = (int)Math.Ceiling(r.Bottom);
		}

		/// <summary>The SKPaint to draw with, antialiased per flags (the paint's flags after the canvas's draw filter).</summary>
		internal SKPaint ForDraw(PaintFlags flags)
		{
			Sk.IsAntialias = (flags & PaintFlags.AntiAlias) != 0;
			return Sk;
		}
	}

	public class DrawFilter : Java.Lang.Object { }

	public class PaintFlagsDrawFilter : DrawFilter
	{
		internal readonly PaintFlags Clear, Set;
		public PaintFlagsDrawFilter(PaintFlags clearBits, PaintFlags setBits) { Clear = clearBits; Set = setBits; }
	}

	public class Shader : Java.Lang.Object
	{
		public enum TileMode { Clamp, Repeat, Mirror }
		internal SKShader Sk;

		internal static SKColor[] Colors(int[] colors, float[] positions)
		{
			// These throw ArgumentException; Android's gradients throw Java's
			// IllegalArgumentException with the same messages.
			if (colors.Length < 2) throw new ArgumentException("needs >= 2 number of colors");
			if (positions != null && positions.Length != colors.Length) throw new ArgumentException("color and position arrays must be of equal length");
			return Array.ConvertAll(colors, c => new SKColor((uint)c));
		}
	}

	public class LinearGradient : Shader
	{
		public LinearGradient(float x0, float y0, float x1, float y1, int[] colors, float[] positions, TileMode tile)
		{
			Sk = SKShader.CreateLinearGradient(new SKPoint(x0, y0), new SKPoint(x1, y1), Colors(colors, positions), positions, (SKShaderTileMode)tile);
		}
	}

	public class RadialGradient : Shader
	{
		public RadialGradient(float centerX, float centerY, float radius, int[] colors, float[] stops, TileMode tileMode)
		{
			if (radius <= 0) throw new ArgumentException("radius must be > 0");
			Sk = SKShader.CreateRadialGradient(new SKPoint(centerX, centerY), radius, Colors(colors, stops), stops, (SKShaderTileMode)tileMode);
		}
	}

	public enum TypefaceStyle { Normal, Bold, Italic, BoldItalic }

	public class Typeface : Java.Lang.Object
	{
		internal readonly SKTypeface Sk;
		Typeface(SKTypeface sk) { Sk = sk; }

		/// <summary>A sans-serif face as on Android (Skia's own default here may be a serif face).</summary>
		internal static readonly SKTypeface DefaultSk = SKFontManager.Default.MatchFamily("Roboto") ?? SKFontManager.Default.MatchFamily("DejaVu Sans")
			?? SKFontManager.Default.MatchFamily("Liberation Sans") ?? SKTypeface.Default;

		/// <summary>The font file at path in the assets; the default typeface when it is not there or not a font.</summary>
		public static Typeface CreateFromAsset(Android.Content.Res.AssetManager mgr, string path)
		{
			try
			{
				using var s = mgr.Open(path);
				var tf = SKTypeface.FromStream(s);
				if (tf != null) return new Typeface(tf);
			}
			catch (Exception) { }
			return new Typeface(DefaultSk);
		}
	}
}
