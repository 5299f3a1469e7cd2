// Stands in for Mono.Android's Android.Graphics.Color: a 32-bit ARGB value.
namespace Android.Graphics
{
	public struct Color
	{
		/// <summary>
		/// Keeps only the packed value; Mono.Android's Color also has A, R, G and B properties.
		/// </summary>
		readonly int argb;
		public Color(int argb) { this.argb = argb; }
		public Color(int r, int g, int b) : this(255, r, g, b, 0) { }
		Color(int a, int r, int g, int b, int _) { argb = (a & 255) << 24 | (r & 255) << 16 | (g & 255) << 8 | (b & 255); }

		public int ToArgb() => argb;
		public static implicit operator int(Color c) => c.argb;

		public static Color Argb(int a, int r, int g, int b) => new Color(a, r, g, b, 0);
		public static int GetAlphaComponent(int color) => (color >> 24) & 255;
		public static int GetRedComponent(int color) => (color >> 16) & 255;
		public static int GetGreenComponent(int color) => (color >> 8) & 255;
		public static int GetBlueComponent(int color) => color & 255;

		public static Color Transparent => new Color(0);
		public static Color Black => new Color(unchecked((int)0xFF000000));
		public static Color White => new Color(unchecked((int)0xFFFFFFFF));
		public static Color HotPink => new Color(unchecked((int)0xFFFF69B4));
	}
}
