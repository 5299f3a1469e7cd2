/*
 * Loads one panel through TestApp and checks what the shape, text and image views compute and
 * draw, mostly by sampling pixels of screenshots from screen.Draw. W and its one-letter companions
 * build the panel's XML, and Files pairs that XML with a project declaring the bound variables. At
 * maps a point in design units to screen pixels by K and compares all four channels of the pixel
 * there. Set and View reach variables and views on the UI thread. The constructor opens a fresh
 * screen for each test, and Dispose quits it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.Graphics;
using Device;
using HMI.Utils;
using HMI.Views;
using SkiaSharp;
using Xunit;

namespace HMI.Tests
{
	/// <summary>
	/// The shape, text and image widgets of one panel (800x500 design units, shown on a 1280x800
	/// screen, so 1.6 screen pixels a unit): what their views compute and draw.
	/// </summary>
	[Collection("Global")]
	public class ShapeWidgetTests : IDisposable
	{
		/// <summary>
		/// Screen pixels per design unit: 1280 / 800 and 800 / 500 both give 1.6.
		/// </summary>
		const float K = 1.6f;

		/// <summary>
		/// Builds a widget element with X, Y, Width and Height as Float members, followed by any
		/// extra members; for example, 20, 20, 120, 80 puts the box at 20,20 and sizes it 120 by
		/// 80.
		/// </summary>
		static string W(string type, string name, float x, float y, float w, float h, string members)
		{
			return "<" + type + " name=\"" + name + "\"><Float name=\"X\">" + x + "</Float><Float name=\"Y\">" + y + "</Float><Float name=\"Width\">" + w
				+ "</Float><Float name=\"Height\">" + h + "</Float>" + members + "</" + type + ">";
		}

		static string C(string name, string value) { return "<Color name=\"" + name + "\">" + value + "</Color>"; }
		static string F(string name, string value) { return "<Float name=\"" + name + "\">" + value + "</Float>"; }
		static string S(string name, string value) { return "<String name=\"" + name + "\">" + value + "</String>"; }
		/// <summary>
		/// Points form a flat x,y list: 20,140,140,240 is a segment from 20,140 to 140,240.
		/// </summary>
		static string P(string points) { return "<Array name=\"Points\" of=\"Float\">" + points + "</Array>"; }
		static string V(string name, string type) { return "<Variable name=\"" + name + "\"><String name=\"DataType\">" + type + "</String></Variable>"; }

		static readonly string Stroke = C("StrokeColor", "0xFF000000") + F("StrokeWidth", "4");

		static readonly string Contents =
			W("Rectangle", "Rect", 20, 20, 120, 80, C("Color", "0xFFFF0000") + Stroke + F("Radius", "10"))
			+ W("Rectangle", "Linear", 160, 20, 120, 80, C("Color", "G:0,0|1,0|0xFFFF0000,0xFF0000FF|0,1"))
			+ W("Ellipse", "Radial", 300, 20, 120, 80, C("Color", "R:0.5,0.5|0xFFFFFFFF,0xFF008000|0,1") + Stroke)
			+ W("Rectangle", "Turned", 460, 20, 80, 80, C("Color", "0xFF00C000") + F("Rotation", "45") + F("Scale", "50"))
			+ W("Ellipse", "Faint", 580, 20, 80, 80, C("Color", "0xFF0000FF") + F("Alpha", "0.5"))
			+ W("Ellipse", "FaintFirst", 700, 120, 50, 50, F("Alpha", "0.5") + C("Color", "0xFF0000FF"))
			+ W("Line", "Line", 0, 0, 0, 0, P("20,140,140,240") + C("StrokeColor", "0xFFFFFF00") + F("StrokeWidth", "6"))
			+ W("PolyLine", "PolyLine", 0, 0, 0, 0, P("160,240,200,140,240,240,280,140") + Stroke)
			+ W("Polygon", "Polygon", 0, 0, 0, 0, P("300,240,360,140,420,240") + C("Color", "0xFFFF8000") + Stroke)
			+ W("BezierCurve", "Bezier", 0, 0, 0, 0, P("440,240,440,140,560,140,560,240") + C("StrokeColor", "0xFF00FFFF") + F("StrokeWidth", "4"))
			+ W("Arc", "Arc", 20, 260, 100, 100, C("StrokeColor", "0xFFFF00FF") + F("StrokeWidth", "8") + F("StartAngle", "0") + F("SweepAngle", "@Var:Angle"))
			+ W("Pie", "Pie", 140, 260, 100, 100, C("Color", "0xFF0080FF") + Stroke + F("StartAngle", "-90") + F("SweepAngle", "270"))
			+ W("Sector", "Sector", 260, 260, 100, 100, C("Color", "0xFF80FF00") + F("StartAngle", "180") + F("SweepAngle", "180") + F("InnerRadius", "50") + F("ThresholdThicknessPercent", "50"))
			+ W("Text", "Left", 380, 260, 200, 40, C("Color", "0xFFFFFFFF") + F("TextSize", "20") + S("HAlign", "Left") + S("VAlign", "Top") + S("Format", "AllCaps") + S("Value", "left top"))
			+ W("Text", "Right", 380, 310, 200, 50, C("Color", "0xFFFFFF00") + F("TextSize", "20") + S("HAlign", "Right") + S("VAlign", "Bottom") + S("Format", "Number") + "<Int name=\"DecimalDigits\">0</Int><Float name=\"Value\">@Exp:@Var:Level * 1000</Float>")
			+ W("Text", "Bound", 600, 260, 180, 100, C("Color", "0xFF00FF00") + F("TextSize", "30") + S("Value", "@Var:Level"))
			+ W("Image", "Plain", 20, 380, 100, 100, S("Source", "@Var:Pic") + "<Bool name=\"ScaleToFit\">true</Bool>" + Stroke)
			+ W("Image", "Flipped", 140, 380, 100, 100, S("Source", "@Var:Pic") + "<Bool name=\"ScaleToFit\">true</Bool>" + S("Flip", "Horizontal"))
			+ W("Image", "Turned90", 260, 380, 100, 100, S("Source", "@Var:Pic") + "<Bool name=\"ScaleToFit\">true</Bool>" + F("ImageRotation", "90"))
			+ W("Part", "Themed", 380, 380, 100, 100, S("Theme", "Dark") + "<Array name=\"Children\">"
				+ W("Image", "ThemedImage", 0, 0, 100, 100, S("Source", "@Var:Pic") + "<Bool name=\"ScaleToFit\">true</Bool>") + "</Array>")
			+ W("SlicedImage", "Sliced", 500, 380, 280, 100, S("Source", "@Var:Frame") + "<Array name=\"Slices\" of=\"Int\">2,2,2,2</Array>")
			+ W("Rectangle", "Named", 600, 140, 60, 40, C("Color", "Blue"))
			+ W("Rectangle", "Recoloured", 680, 20, 100, 30, C("Color", "@Var:Fill") + C("StrokeColor", "@Var:Edge") + F("StrokeWidth", "2"))
			+ W("Image", "Rebound", 680, 60, 100, 40, S("Source", "@Var:Pic2") + "<Bool name=\"ScaleToFit\">@Var:Fit</Bool>" + S("Flip", "@Var:FlipTo") + F("ImageRotation", "@Var:Turn"))
			+ W("Sector", "Swept", 690, 190, 60, 60, C("Color", "0xFF80FF00") + F("StartAngle", "0") + F("SweepAngle", "@Var:Angle") + F("ThresholdThicknessPercent", "100"));

		/// <summary>
		/// Maps paths relative to the project folder to their contents. The panel background
		/// 0xFF404040 is the Back colour that the pixel checks expect wherever nothing is drawn.
		/// </summary>
		static readonly Dictionary<string, string> Files = new Dictionary<string, string> {
			{ "project.xml", "<Project Version=\"3\"><String name=\"FirstPanel\">main1</String><Int name=\"ScreenWidth\">800</Int><Int name=\"ScreenHeight\">500</Int>"
				+ "<Array name=\"Variables\">" + V("Angle", "REAL") + V("Level", "INT") + V("Pic", "STRING") + V("Frame", "STRING")
				+ V("Fill", "STRING") + V("Edge", "STRING") + V("Pic2", "STRING") + V("Fit", "BOOL") + V("FlipTo", "STRING") + V("Turn", "REAL") + "</Array></Project>" },
			{ "panels/main1.xml", "<Panel><Color name=\"Color\">0xFF404040</Color><Array name=\"Contents\">" + Contents + "</Array></Panel>" },
		};

		readonly Screen screen;

		public ShapeWidgetTests()
		{
			screen = TestApp.Open(Files);
			// the trial watermark lies over the panel
			TestApp.OnUi(() => Global.Activity.FindViewById<Android.Views.View>(HMI.Resource.Id.freeTextLinearLayout).Visibility = Android.Views.ViewStates.Gone);
		}

		public void Dispose()
		{
			screen.Quit();
		}

		static void Png(string file, int w, int h, Func<int, int, SKColor> color)
		{
			// Creates the folder first, since the themed copy goes into subfolders that do not
			// exist yet.
			Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
			using SKBitmap b = new SKBitmap(w, h);
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
					b.SetPixel(x, y, color(x, y));
			using SKData data = b.Encode(SKEncodedImageFormat.Png, 100);
			File.WriteAllBytes(file, data.ToArray());
		}

		/// <summary>Writes the images, then binds them (red/blue over green/yellow quarters; a themed all-grey copy; a white frame around black).</summary>
		void ShowImages()
		{
			// The themed copy has the same file name under Themes/Dark, so the image inside the
			// Part themed Dark is expected to be grey while the others show the quarters.
			string images = Global.Project.GetProjectPath() + "/images/";
			// Quarters of a 4 by 4 picture: red top left, blue top right, lime bottom left, yellow
			// bottom right.
			Png(images + "q.png", 4, 4, (x, y) => y < 2 ? (x < 2 ? SKColors.Red : SKColors.Blue) : (x < 2 ? SKColors.Lime : SKColors.Yellow));
			Png(images + "Themes/Dark/images/q.png", 4, 4, (x, y) => SKColors.Gray);
			// A white border two pixels thick around a black 2 by 2 centre.
			Png(images + "frame.png", 6, 6, (x, y) => x < 2 || y < 2 || x > 3 || y > 3 ? SKColors.White : SKColors.Black);
			Set("Pic", v => v.SetStringValue("q.png"));
			Set("Frame", v => v.SetStringValue("frame.png"));
		}

		static DisplayObjectView View(string name)
		{
			DisplayObjectView found = null;
			// Leaves null when no view on the current panel has that name.
			TestApp.OnUi(() => found = Global.Activity.currPanelView.childViews.Find(v => v.coreStruct.Name == name));
			return found;
		}

		static void Set(string variable, Action<HMI.Variables.Variable> set)
		{
			TestApp.OnUi(() => set(Global.Project.Variables[variable]));
		}

		/// <summary>The colour on screen at a point in design units, within a few levels a channel.</summary>
		static bool At(Bitmap shot, float x, float y, uint argb)
		{
			// Truncates to whole pixels, so 80,60 becomes 128,96. It then compares the blue,
			// green, red and alpha bytes in turn, each masked to 255 so the int's sign does not
			// matter, and fails on any difference above 12.
			int c = shot.GetPixel((int)(x * K), (int)(y * K));
			for (int shift = 0; shift < 32; shift += 8)
				if (Math.Abs(((c >> shift) & 255) - (int)((argb >> shift) & 255)) > 12)
					return false;
			return true;
		}

		static void Check(Bitmap shot, float x, float y, uint argb)
		{
			Assert.True(At(shot, x, y, argb), x + "," + y + ": 0x" + shot.GetPixel((int)(x * K), (int)(y * K)).ToString("X8"));
		}

		const uint Back = 0xFF404040;

		/// <summary>
		/// Each case is a design-unit point and the colour expected there. Rect spans 20..140 by
		/// 20..100 with radius 10, so 139.5,99.5 lies about 13.4 units from the corner arc's centre
		/// at 130,90, beyond the radius plus half the stroke. Half-alpha blue over Back gives about
		/// 0x40 / 2 = 0x20 for red and green, and (0x40 + 0xFF) / 2 ≈ 0xA0 for blue.
		/// </summary>
		[Theory]
		[InlineData(80, 60, 0xFFFF0000)]	// rectangle fill
		[InlineData(20, 60, 0xFF000000)]	// its stroke
		[InlineData(139.5, 99.5, Back)]	// its rounded corner
		[InlineData(162, 60, 0xFFFC0003)]	// linear gradient, red end
		[InlineData(278, 60, 0xFF0300FC)]	// blue end
		[InlineData(360, 60, 0xFFFFFFFF)]	// radial gradient centre
		[InlineData(630, 160, 0xFF000000)]	// a colour name, which is no colour: black
		[InlineData(620, 60, 0xFF2020A0)]	// half-transparent blue
		[InlineData(725, 145, 0xFF2020A0)]	// the same with Alpha given before Color
		[InlineData(80, 190, 0xFFFFFF00)]	// line
		[InlineData(200, 141, 0xFF000000)]	// polyline vertex
		[InlineData(240, 160, Back)]	// polyline, open between its legs
		[InlineData(360, 210, 0xFFFF8000)]	// polygon fill
		[InlineData(500, 165, 0xFF00FFFF)]	// bezier midpoint
		[InlineData(500, 200, Back)]	// bezier, not filled
		[InlineData(215, 335, 0xFF0080FF)]	// pie
		[InlineData(165, 285, Back)]	// the quarter the pie leaves out
		[InlineData(310, 275, 0xFF80FF00)]	// sector ring
		[InlineData(310, 310, Back)]	// sector hole
		[InlineData(310, 345, Back)]	// sector, lower half
		public void ShapesDrawTheirFillStrokeAndGradient(float x, float y, uint argb)
		{
			Check(screen.Draw(), x, y, argb);
		}

		[Fact]
		public void GradientsCopyWholeInAnyCulture()
		{
			// de-DE writes decimals with a comma, the same sign that separates gradient stops. The
			// culture is put back in finally, so later tests on this thread are unaffected.
			System.Globalization.CultureInfo saved = System.Globalization.CultureInfo.CurrentCulture;
			try {
				System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
				foreach (string name in new[] { "Linear", "Radial" }) {
					HMI.Core.CoreValueColor color = (HMI.Core.CoreValueColor)View(name).coreStruct.GetMemberValue("Color");
					HMI.Core.CoreValueColor copy = (HMI.Core.CoreValueColor)color.Duplicate();
					Assert.Equal(color.ValueAsString(), copy.ValueAsString());
					Assert.Equal(color.GradientStart, copy.GradientStart);
					Assert.Equal(color.GradientPositions, copy.GradientPositions);
				}
			} finally {
				System.Globalization.CultureInfo.CurrentCulture = saved;
			}
		}

		/// <summary>
		/// Each case is the box expected from the points alone: the line from 20,140 to 140,240
		/// gives 20,140 sized 120 by 100. The Bezier curve itself tops out at 165, yet its box
		/// starts at 140, so the bounds take in its control points.
		/// </summary>
		[Theory]
		[InlineData("Line", 20, 140, 120, 100)]
		[InlineData("PolyLine", 160, 140, 120, 100)]
		[InlineData("Bezier", 440, 140, 120, 100)]
		public void PointsSetTheBounds(string name, float x, float y, float w, float h)
		{
			DisplayObjectView v = View(name);
			Assert.Equal(new[] { x, y, w, h }, new[] { v.x, v.y, v.width, v.height });
		}

		[Fact]
		public void RotationAndScalePivotOnTheCentre()
		{
			Bitmap shot = screen.Draw();
			// a 80x80 square at 460,20 turned 45 degrees and halved: a diamond reaching 28 units from 500,60
			Check(shot, 500, 60, 0xFF00C000);
			// Halving 80 gives 40, whose half-diagonal is about 28.3. So 24 above and 22 right of
			// the centre are inside, while 470,30, inside the unturned square's corner, is not.
			Check(shot, 500, 36, 0xFF00C000);
			Check(shot, 522, 60, 0xFF00C000);
			Check(shot, 470, 30, Back);
		}

		[Fact]
		public void ArcFollowsItsBoundAngle()
		{
			// The box 20..120 by 260..360 centres the arc at 70,310 with radius 50. Both probes
			// sit about 49.5 units out: 105,345 to the lower right and 35,275 to the upper left. A
			// sweep of 90 reaches the first, and a sweep of -180 turns the other way through the
			// upper half to reach the second.
			PaintedPathView arc = (PaintedPathView)View("Arc");
			Check(screen.Draw(), 105, 345, Back);
			Set("Angle", v => v.SetFloatValue(90));
			Assert.False(arc.NeedsRedraw);	// the redraw is scheduled
			Check(screen.Draw(), 105, 345, 0xFFFF00FF);
			Check(screen.Draw(), 35, 275, Back);
			Set("Angle", v => v.SetFloatValue(-180));
			Check(screen.Draw(), 35, 275, 0xFFFF00FF);
			Check(screen.Draw(), 105, 345, Back);
			// a sector on the same angle, and nothing of it at no sweep
			Check(screen.Draw(), 730, 210, 0xFF80FF00);
			Set("Angle", v => v.SetFloatValue(0));
			Check(screen.Draw(), 730, 210, Back);
		}

		[Theory]
		[InlineData("Fill", "0xFF00FF00", "0xFF0000FF")]
		[InlineData("Edge", "0xFF00FF00", "0xFF0000FF")]
		[InlineData("Pic2", "q.png", "frame.png")]
		[InlineData("Fit", "true", "false")]
		[InlineData("FlipTo", "Both", "Vertical")]
		[InlineData("Turn", "90", "180")]
		public void BoundColourImageAndFlipAskForARedraw(string variable, string first, string second)
		{
			ShowImages();
			bool dirty = false;
			TestApp.OnUi(() => {
				// the first change may still find a redraw due from the load
				Global.Project.Variables[variable].SetStringValue(first);
				// Cleared between the two changes, so only the second change can set it.
				Android.Views.View.WindowDirty = false;
				Global.Project.Variables[variable].SetStringValue(second);
				dirty = Android.Views.View.WindowDirty;
			});
			Assert.True(dirty);
		}

		static string Shown(string name)
		{
			// Reads the private textToDisplay field of the named view by reflection; the view must
			// be a TextView.
			return (string)typeof(HMI.Views.TextView).GetField("textToDisplay", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(View(name));
		}

		/// <summary>The bounds, in design units, of the pixels of a colour inside a box.</summary>
		static float[] Ink(Bitmap shot, float x, float y, float w, float h, uint argb)
		{
			// Holds min x, min y, max x and max y, seeded so that the first match sets all four;
			// with no match they stay at the float extremes.
			float[] b = { float.MaxValue, float.MaxValue, float.MinValue, float.MinValue };
			// Steps of 1 / K = 0.625 units move about one screen pixel at a time.
			for (float py = y; py < y + h; py += 1 / K)
				for (float px = x; px < x + w; px += 1 / K)
					if (At(shot, px, py, argb)) {
						b[0] = Math.Min(b[0], px); b[1] = Math.Min(b[1], py);
						b[2] = Math.Max(b[2], px); b[3] = Math.Max(b[3], py);
					}
			return b;
		}

		[Fact]
		public void TextFormatsAlignsAndFollowsItsBinding()
		{
			// With Level at 12, Right shows 12 × 1000 with no decimals and grouping as 12,000,
			// Bound shows 12, and AllCaps turns Left's text upper case.
			Set("Level", v => v.SetIntValue(12));
			Assert.Equal("LEFT TOP", Shown("Left"));
			Assert.Equal("12,000", Shown("Right"));
			Assert.Equal("12", Shown("Bound"));
			Bitmap shot = screen.Draw();
			// Left and top alignment keep the first ink near the box's left edge 380 and top 260.
			// Right and bottom alignment end the ink near 580 and 360. Bound, with no alignment
			// given, centres near 600 + 180 / 2 = 690 and 260 + 100 / 2 = 310.
			float[] left = Ink(shot, 380, 260, 200, 40, 0xFFFFFFFF);
			Assert.InRange(left[0], 380, 384);
			Assert.InRange(left[1], 260, 276);
			float[] right = Ink(shot, 380, 310, 200, 50, 0xFFFFFF00);
			Assert.InRange(right[2], 574, 580);
			Assert.InRange(right[3], 345, 360);
			float[] bound = Ink(shot, 600, 260, 180, 100, 0xFF00FF00);
			Assert.InRange((bound[0] + bound[2]) / 2, 686, 694);
			Assert.InRange((bound[1] + bound[3]) / 2, 305, 315);
		}

		[Fact]
		public void ImagesScaleFlipTurnAndFollowTheirTheme()
		{
			// Before any Source is bound, nothing is drawn where the plain image goes.
			Check(screen.Draw(), 45, 405, Back);
			ShowImages();
			// The horizontal flip swaps left and right, and a quarter turn clockwise brings the
			// lime quarter to the top left and red to the top right. The sliced frame keeps white
			// at its edges, for example 501,381 and 640,380.2, with black across its middle.
			Bitmap shot = screen.Draw();
			// a test image pixel spans 25 units; rows: plain with its border, flipped, turned 90 clockwise, themed, sliced
			(float x, float y, uint argb)[] expected = {
				(45, 405, 0xFFFF0000), (95, 405, 0xFF0000FF), (45, 455, 0xFF00FF00), (95, 455, 0xFFFFFF00), (20, 430, 0xFF000000),
				(165, 405, 0xFF0000FF), (215, 405, 0xFFFF0000), (165, 455, 0xFFFFFF00),
				(285, 405, 0xFF00FF00), (335, 405, 0xFFFF0000), (285, 455, 0xFFFFFF00),
				(430, 430, 0xFF808080),
				(640, 430, 0xFF000000), (501, 381, 0xFFFFFFFF), (779, 479, 0xFFFFFFFF), (640, 380.2f, 0xFFFFFFFF),
			};
			foreach ((float x, float y, uint argb) in expected)
				Check(shot, x, y, argb);
		}

		[Fact]
		public void OutlinedWatermarkWithNoTextDraws()
		{
			// off the UI thread, so a draw that never ends holds up only this test
			System.Threading.Tasks.Task draw = System.Threading.Tasks.Task.Run(() => {
				// An empty Text drawn onto a throwaway 100 by 100 bitmap.
				WaterMark mark = new WaterMark(Global.Activity, 2f, true, 0, 0);
				mark.Text = "";
				mark.Draw(new Canvas(Bitmap.CreateBitmap(100, 100, Bitmap.Config.Argb8888)));
			});
			// Wait returns false if the draw has not finished within 5 seconds, so a draw that
			// never returns fails the test.
			Assert.True(draw.Wait(5000));
		}
	}
}
