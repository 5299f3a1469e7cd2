// Stands in for Mono.Android's Android.Text text layout: TextPaint, Layout, DynamicLayout and the editable buffer they read.
using System.Collections.Generic;
using System.Text;
using Android.Graphics;

namespace Android.Text
{
	public interface IEditable
	{
		IEditable Replace(int st, int en, string text);
		int Length();
	}

	public class EditableFactory : Java.Lang.Object
	{
		public static EditableFactory Instance { get; } = new EditableFactory();
		public IEditable NewEditable(string source) => new Editable(source);

		class Editable : IEditable
		{
			readonly StringBuilder sb;
			public Editable(string s) { sb = new StringBuilder(s ?? ""); }
			public IEditable Replace(int st, int en, string text) { lock (sb) { sb.Remove(st, en - st).Insert(st, text); } return this; }
			public int Length() { lock (sb) return sb.Length; }
			public override string ToString() { lock (sb) return sb.ToString(); }
		}
	}

	public class TextPaint : Paint
	{
		public TextPaint(Paint p) : base(p) { }
	}

	/// <summary>Text broken into lines at word boundaries to fit Width, each line placed by the alignment.</summary>
	public class Layout : Java.Lang.Object
	{
		public enum Alignment { AlignNormal, AlignOpposite, AlignCenter }

		protected readonly object text;
		protected readonly TextPaint paint;
		readonly Alignment align;
		readonly float spacingMult, spacingAdd;
		readonly bool includePad;

		protected Layout(object text, TextPaint paint, int width, Alignment align, float spacingMult, float spacingAdd, bool includePad)
		{
			this.text = text; this.paint = paint; Width = width; this.align = align;
			this.spacingMult = spacingMult; this.spacingAdd = spacingAdd; this.includePad = includePad;
		}

		public int Width { get; }
		public int Height { get { Lines(out var h, out _); return h; } }

		/// <summary>The lines of the text and, per line, its top; h is the whole height.</summary>
		List<(string line, float top, float width)> Lines(out int h, out float firstAscent)
		{
			using var font = paint.Font();
			var m = font.Metrics;
			float ascent = m.Ascent, descent = m.Descent;
			float lineHeight = (descent - ascent) * spacingMult + spacingAdd;
			var lines = new List<(string, float, float)>();
			float y = includePad ? m.Ascent - m.Top : 0;
			foreach (var para in text.ToString().Split('\n'))
				foreach (var line in Wrap(para, font))
				{
					lines.Add((line, y, font.MeasureText(line)));
					y += lineHeight;
				}
			if (lines.Count > 0) y -= lineHeight - (descent - ascent);
			if (includePad) y += m.Bottom - m.Descent;
			h = (int)System.Math.Ceiling(y);
			firstAscent = ascent;
			return lines;
		}

		/// <summary>Breaks after spaces while the line fits; a word wider than the line is broken by characters.</summary>
		IEnumerable<string> Wrap(string para, SkiaSharp.SKFont font)
		{
			int start = 0;
			while (start < para.Length)
			{
				int fit = (int)font.BreakText(para.Substring(start), Width);
				if (fit <= 0) fit = 1;
				int end = start + fit;
				if (end < para.Length)
				{
					// Only spaces are break points here; Android's line breaker also breaks at
					// other points, such as after a hyphen.
					int sp = para.LastIndexOf(' ', end, end - start);
					if (sp >= start && para[end] != ' ') end = sp + 1;
					while (end < para.Length && para[end] == ' ') end++;
				}
				yield return para.Substring(start, end - start).TrimEnd(' ');
				start = end;
			}
			if (para.Length == 0) yield return "";
		}

		public void Draw(Canvas canvas)
		{
			var lines = Lines(out _, out float ascent);
			foreach (var (line, top, w) in lines)
			{
				float x = align == Alignment.AlignNormal ? 0 : align == Alignment.AlignOpposite ? Width - w : (Width - w) / 2;
				canvas.DrawText(line, x, top - ascent, paint);
			}
		}
	}

	public class DynamicLayout : Layout
	{
		public DynamicLayout(IEditable text, TextPaint paint, int width, Alignment align, float spacingMult, float spacingAdd, bool includePad)
			: base(text, paint, width, align, spacingMult, spacingAdd, includePad) { }
	}
}
