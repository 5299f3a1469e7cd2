/*
 * Builds one panel from string helpers, opens it with INT and STRING variables, and checks each
 * part widget three ways: model members the widget writes back (Member), private view fields read
 * by reflection (Field), and pixels of a drawn frame (Pixel). Find walks dotted names through the
 * view tree from the current panel, and Set changes a variable on the UI thread. The screen is
 * opened by a field initializer, so every test starts on a new panel, and Dispose quits it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Graphics;
using Device;
using HMI.Utils;
using HMI.Views;
using Xunit;

namespace HMI.Tests
{
	/// <summary>
	/// The part widgets (gauge, bar graph, slider, scales, switch, selector, callout, groups, web)
	/// of one panel opened through HMIActivity, bound to variables.
	/// </summary>
	[Collection("Global")]
	public class PartWidgetTests : IDisposable
	{
		/// <summary>
		/// Each member helper writes one typed element, such as &lt;Float
		/// name="n"&gt;v&lt;/Float&gt;; R prefixes its value with "#Part:".
		/// </summary>
		static string F(string n, double v) { return "<Float name=\"" + n + "\">" + v + "</Float>"; }
		static string S(string n, string v) { return "<String name=\"" + n + "\">" + v + "</String>"; }
		static string I(string n, string v) { return "<Int name=\"" + n + "\">" + v + "</Int>"; }
		static string C(string n, string v) { return "<Color name=\"" + n + "\">" + v + "</Color>"; }
		static string R(string n, string v) { return "<Path name=\"" + n + "\">#Part:" + v + "</Path>"; }
		/// <summary>
		/// Box gives absolute X, Y, Width and Height; LP gives StandardLayoutParams of strings such
		/// as "C", "M" or "90%", used by children inside parts.
		/// </summary>
		static string Box(double x, double y, double w, double h) { return F("X", x) + F("Y", y) + F("Width", w) + F("Height", h); }
		static string LP(string x, string y, string w, string h)
		{
			return "<StandardLayoutParams name=\"LayoutParams\">" + S("X", x) + S("Y", y) + S("Width", w) + S("Height", h) + "</StandardLayoutParams>";
		}
		/// <summary>
		/// El and Arr only concatenate their bodies, so the XML nests exactly as the calls do.
		/// </summary>
		static string El(string type, string name, params string[] body) { return "<" + type + " name=\"" + name + "\">" + string.Concat(body) + "</" + type + ">"; }
		static string Arr(string name, params string[] items) { return "<Array name=\"" + name + "\">" + string.Concat(items) + "</Array>"; }
		/// <summary>
		/// extra goes after the colour, for members such as Scale or IsVisible.
		/// </summary>
		static string Rect(string n, double x, double y, double w, double h, string color, string extra = "") { return El("Rectangle", n, Box(x, y, w, h), C("Color", color), extra); }

		/// <summary>
		/// Start and sweep begin at 0; the gauge test reads back the angles the gauge set from its
		/// thresholds.
		/// </summary>
		static string Band(string name) { return El("Sector", name, Box(0, 0, 300, 300), C("Color", "0xFFE0A020"), F("StartAngle", 0), F("SweepAngle", 0), F("InnerRadius", 62), F("ThresholdThicknessPercent", 8)); }
		/// <summary>
		/// Level on 0..100 over a 270° sweep with thresholds 10, 25, 75 and 90; the #Part paths
		/// name its Children. The hand runs from the centre (150, 150) to (288, 150), pointing
		/// along +x before rotation.
		/// </summary>
		static readonly string Gauge = El("CircularGaugePart", "Gauge", Box(20, 20, 300, 300), S("Variable", "@Var:Level"), F("Min", 0), F("Max", 100),
			F("RotationAngle", 0), F("SweepAngle", 270), S("LabelRingPosition", "Outer"), S("ScaleRingPosition", "Inner"), F("LabelRingRadiusPercent", 18), F("ScaleRingRadiusPercent", 12), F("LabelOffset", 0),
			"<Bool name=\"ShowThreshold\">true</Bool><Bool name=\"ShowThresholdLoLo\">true</Bool><Bool name=\"ShowThresholdLo\">true</Bool><Bool name=\"ShowThresholdNormal\">true</Bool><Bool name=\"ShowThresholdHi\">true</Bool><Bool name=\"ShowThresholdHiHi\">true</Bool>",
			F("ThresholdValueLoLo", 10), F("ThresholdValueLo", 25), F("ThresholdValueHi", 75), F("ThresholdValueHiHi", 90),
			R("ThresholdLoLoPath", "Children.LoLo"), R("ThresholdLoPath", "Children.Lo"), R("ThresholdNormalPath", "Children.Normal"), R("ThresholdHiPath", "Children.Hi"), R("ThresholdHiHiPath", "Children.HiHi"),
			R("ScalePath", "Children.Scale"), R("LabelsPath", "Children.Labels"), R("NeedlePath", "Children.Needle"), S("NeedleViewPath", "Needle"),
			Arr("Children", El("Shell", "Shell", Box(0, 0, 300, 300), C("Color", "0xFF33414F"), F("SweepAngle", 270), F("InnerRadius", 20), F("BorderWidth", 8), S("MeterShape", "Pie")),
				Band("LoLo"), Band("Lo"), Band("Normal"), Band("Hi"), Band("HiHi"),
				El("CircularScale", "Scale", Box(0, 0, 300, 300), F("SweepAngle", 270), F("InnerRadius", 0), F("OuterRadius", 0), I("MajorTickDivisions", "10"), I("MinorTickDivisions", "5"),
					F("MajorTickStrokeWidth", 3), C("MajorTickStrokeColor", "0xFFFFFFFF"), F("MinorTickStrokeWidth", 1), C("MinorTickStrokeColor", "0xFFCCCCCC"), F("MinorTickStrokeLength", 50), S("MinorTickAlignment", "Outer")),
				El("CircularScaleLabels", "Labels", Box(0, 0, 300, 300), C("Color", "0xFFFFFFFF"), F("TextSize", 14), I("NumLabels", "10"), F("MinValue", 0), F("MaxValue", 100), F("SweepAngle", 270), F("Radius", 0), F("LabelOffset", 0)),
				El("LayerGroup", "Needle", Box(0, 0, 300, 300), F("Rotation", 0), F("Scale", 100), Arr("Children",
					El("Polygon", "Hand", Box(0, 0, 300, 300), C("Color", "0xFFFF5050"), "<Array name=\"Points\" of=\"Float\">150,145,288,150,150,155</Array>")))));

		/// <summary>
		/// BarSizePercent 40 sets the bar's thickness in an inset of 90% of the part; the marker is
		/// 60% across and 4% along the bar.
		/// </summary>
		static string Bar(string name, double x, double y, double w, double h, bool vert, string from)
		{
			return El("BarGraphPart", name, Box(x, y, w, h), S("Variable", "@Var:Level"), F("Min", 0), F("Max", 100), S("Orientation", vert ? "Vertical" : "Horizontal"),
				F("BarSizePercent", 40), F("ScaleSizePercent", 25), F("LabelsSizePercent", 30), S("BarPosition", vert ? "Center" : "Middle"), S("ScalePosition", vert ? "Left" : "Top"),
				S("LabelsPosition", vert ? "Right" : "Bottom"), S("DrawBarFrom", from), R("BarPath", "Children.Inset.Children.Bar"), R("MarkerPath", "Children.Inset.Children.Marker"),
				R("ScalePath", "Children.Scale"), R("LabelsPath", "Children.Labels"),
				Arr("Children", El("Group", "Inset", LP("C", "M", "90%", "90%"), Arr("Children",
						El("Rectangle", "Bar", LP("C", "M", "40%", "100%"), C("Color", "0xFF3A8FD8")),
						El("Rectangle", "Marker", LP("C", "M", vert ? "60%" : "4%", vert ? "4%" : "60%"), C("Color", "0xFFFFD000")))),
					El("LinearScale", "Scale", LP("L", "T", "25%", "25%"), S("Orientation", vert ? "Vertical" : "Horizontal"), I("MajorTickDivisions", "4"), I("MinorTickDivisions", "5"),
						C("MajorTickStrokeColor", "0xFFFFFFFF"), C("MinorTickStrokeColor", "0xFFAAAAAA")),
					El("LinearScaleLabels", "Labels", LP("R", "B", "30%", "30%"), C("Color", "0xFFFFFFFF"), F("TextSize", 12), S("Orientation", vert ? "Vertical" : "Horizontal"), I("NumLabels", "4"), F("MinValue", 0), F("MaxValue", 100))));
		}

		static string Switch(string name, double x, double y, string imageScale)
		{
			return El("SwitchPart", name, Box(x, y, 200, 120), S("Variable", "@Var:Sw"), S("IconViewPath", "Icon"), imageScale, Arr("Children",
				El("Selector", "State", LP("L", "T", "100%", "100%"), I("SelectedIndex", "@Var:Sw"), Arr("Selections",
					Rect("Off", 0, 0, 200, 120, "0xFF5A5A5A"), Rect("On", 0, 0, 200, 120, "0xFF28C850"))),
				Rect("Icon", 75, 35, 50, 50, "0xFFFFFFFF", F("Scale", 100))));
		}

		/// <summary>
		/// The positions here are what the pixel checks aim at.
		/// </summary>
		static readonly string Panel = "<Panel>" + C("Color", "0xFF1E2A36") + Arr("Contents", Gauge,
			Bar("VBar", 350, 20, 140, 300, true, "Middle"), Bar("HBar", 520, 20, 420, 120, false, "Left"),
			El("LinearScale", "LScale", Box(520, 170, 420, 30), S("Orientation", "Horizontal"), I("MajorTickDivisions", "5"), I("MinorTickDivisions", "4"), F("MajorTickStrokeWidth", 3),
				C("MajorTickStrokeColor", "0xFFFFFFFF"), F("MinorTickStrokeWidth", 1), C("MinorTickStrokeColor", "0xFFAAAAAA"), F("MinorTickStrokeLength", 50), S("MinorTickAlignment", "Top")),
			El("LinearScaleLabels", "LLabels", Box(520, 205, 420, 30), C("Color", "0xFFFFFFFF"), F("TextSize", 16), S("Orientation", "Horizontal"), I("NumLabels", "5"), F("MinValue", 0), F("MaxValue", 500)),
			El("Shell", "Shell2", Box(980, 20, 280, 280), C("Color", "0xFF445566"), F("SweepAngle", 240), F("InnerRadius", 40), "<Float name=\"BorderWidth\">@Var:Border</Float>", S("MeterShape", "Pie")),
			Switch("Switch", 520, 260, F("ImageScale", 60)), Switch("Switch2", 520, 390, ""),
			El("Selector", "Sel", Box(760, 260, 200, 120), I("SelectedIndex", "@Var:Sel"), Arr("Selections",
				Rect("S0", 0, 0, 200, 120, "0xFFC03030"), Rect("S1", 0, 0, 200, 120, "0xFF30A040"), Rect("S2", 0, 0, 200, 120, "0xFF3050C0"))),
			El("Selector", "Queued", Box(760, 390, 200, 60), "<Bool name=\"UsesQueue\">true</Bool>", I("SelectedIndex", "@Var:Q"), Arr("Selections",
				Rect("Q0", 0, 0, 200, 60, "0xFFC03030"), Rect("Q1", 0, 0, 200, 60, "0xFF30A040"), Rect("Q2", 0, 0, 200, 60, "0xFF3050C0"))),
			El("Callout", "Call", Box(980, 320, 280, 120), C("Color", "0xFFFFF0B0"), F("Radius", 10), S("PointsTo", "Bottom"), F("CalloutLength", 30), F("CalloutDepth", 20)),
			El("Group", "Grp", Box(20, 360, 300, 140), Arr("Children", Rect("G1", 0, 0, 300, 140, "0xFF504070"), El("Ellipse", "G2", Box(100, 20, 100, 100), C("Color", "0xFFE0E0FF")))),
			El("LayerGroup", "Layers", Box(340, 360, 160, 140), Arr("Children", Rect("L1", 0, 0, 160, 140, "0xFF705040"), Rect("L2", 30, 30, 100, 80, "0xFFFF9060"))),
			El("Part", "Part1", Box(20, 520, 300, 140), S("Variable", "@Var:Level"), R("DataQualityIndicatorPath", "Children.Bad"), Arr("Children",
				Rect("Bg", 0, 0, 300, 140, "0xFF406050"), Rect("Bad", 260, 10, 30, 30, "0xFFFF0000", "<Bool name=\"IsVisible\">false</Bool>"))),
			El("SliderPart", "Slider", Box(340, 540, 440, 100), S("Variable", "@Var:Level"), F("Min", 0), F("Max", 100), S("Orientation", "Horizontal"), F("BarSizePercent", 30),
				S("BarPosition", "Middle"), S("DrawBarFrom", "Left"), F("SnapInterval", 1), R("BarPath", "Children.Foreground.Children.Inset.Children.Bar"),
				R("MarkerPath", "Children.Foreground.Children.Inset.Children.Marker"), R("InsetPath", "Children.Foreground.Children.Inset"), R("TrackPath", "Children.Foreground.Children.Inset.Children.Track"),
				Arr("Children", El("Group", "Foreground", LP("L", "T", "100%", "100%"), Arr("Children", El("Group", "Inset", Box(20, 20, 400, 60), Arr("Children",
					El("Rectangle", "Track", LP("L", "M", "100%", "20%"), C("Color", "0xFF101820")),
					El("Rectangle", "Bar", LP("L", "M", "100%", "20%"), C("Color", "0xFF3AD88F")),
					El("Ellipse", "Marker", LP("C", "M", "40", "40"), F("Width", 40), F("Height", 40), C("Color", "0xFFFFFFFF")))))))),
			El("Web", "Web", Box(800, 460, 460, 320), S("Url", "@Var:Url")),
			El("CircularScale", "Plain", Box(620, 660, 130, 130), F("SweepAngle", 270), F("InnerRadius", 60), F("OuterRadius", 90), I("MajorTickDivisions", "4"),
				F("MajorTickStrokeWidth", 4), C("MajorTickStrokeColor", "0xFFFF00FF"))) + "</Panel>";

		/// <summary>
		/// Level starts at 40, Sel at 1 and Border at 10; Q and Sw have no Value.
		/// </summary>
		static readonly string Project = "<Project Version=\"3\">" + S("FirstPanel", "main1") + I("ScreenWidth", "1280") + I("ScreenHeight", "800") + Arr("Variables",
			El("Variable", "Level", S("DataType", "INT"), I("Value", "40")), El("Variable", "Sel", S("DataType", "INT"), I("Value", "1")), El("Variable", "Q", S("DataType", "INT")),
			El("Variable", "Sw", S("DataType", "INT")), El("Variable", "Border", S("DataType", "INT"), I("Value", "10")), El("Variable", "Url", S("DataType", "STRING"), S("Value", "http://example.test/a"))) + "</Project>";

		/// <summary>
		/// Runs for every test, since xUnit makes a new instance for each.
		/// </summary>
		readonly Screen screen = TestApp.Open(new Dictionary<string, string> { { "project.xml", Project }, { "panels/main1.xml", Panel } });

		public void Dispose()
		{
			screen.Quit();
		}

		/// <summary>
		/// Each dotted name is looked up among the childViews of the view found so far; First
		/// throws when a name is absent.
		/// </summary>
		static DisplayObjectView Find(string path)
		{
			DisplayObjectView view = Global.Activity.currPanelView;
			foreach (string name in path.Split('.'))
				view = ((GroupView)view).childViews.First(v => v.coreStruct.Name == name);
			return view;
		}

		/// <summary>
		/// Walks the base types because GetField with NonPublic does not return private fields
		/// declared on a base class.
		/// </summary>
		static object Field(object o, string name)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType) {
				FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (f != null)
					return f.GetValue(o);
			}
			throw new MissingFieldException(name);
		}

		/// <summary>
		/// Reads the view's struct member as a float, not what was drawn.
		/// </summary>
		static float Member(string path, string member)
		{
			return Find(path).coreStruct.GetMemberValue(member).ValueAsFloat();
		}

		/// <summary>
		/// Made through TestApp.OnUi, so the variable changes on the UI thread rather than the test
		/// thread.
		/// </summary>
		static void Set(string variable, int value)
		{
			TestApp.OnUi(() => Global.Project.Variables[variable].Value.SetIntValue(value));
		}

		/// <summary>
		/// GetPixel returns a signed ARGB int; the cast lets it equal uint literals such as
		/// 0xFF1E2A36u.
		/// </summary>
		static uint Pixel(Bitmap bitmap, int x, int y)
		{
			return (uint)bitmap.GetPixel(x, y);
		}

		[Fact]
		public void GaugeTurnsItsNeedleWithTheValueAndLaysOutItsBandsScaleAndLabels()
		{
			// Sweep 270 centred on the bottom: 0 % at 135°, 100 % at 45°
			Assert.Equal(243, Member("Gauge.Needle", "Rotation"), 2);
			Set("Level", 100);
			Assert.Equal(45, Member("Gauge.Needle", "Rotation"), 2);
			// LoLo 0-10, Lo 10-25, Normal 25-75, Hi 75-90, HiHi 90-100 %
			float[][] bands = new[] { "LoLo", "Lo", "Normal", "Hi", "HiHi" }.Select(b => new[] { Member("Gauge." + b, "StartAngle"), Member("Gauge." + b, "SweepAngle") }).ToArray();
			// Each band starts where the last ended and sweeps its share of 270: 10% is 27, 15% is
			// 40.5, 50% is 135; HiHi starts at 135 + 243 = 378, shown as 18.
			Assert.Equal(new[] { 135f, 27f, 162f, 40.5f, 202.5f, 135f, 337.5f, 40.5f, 18f, 27f }, bands.SelectMany(b => b));
			// Scale ring inside the label ring: 70-82 % of the radius; labels at 82 %
			Assert.Equal(new[] { 70f, 82f, 82f }, new[] { Member("Gauge.Scale", "InnerRadius"), Member("Gauge.Scale", "OuterRadius"), Member("Gauge.Labels", "Radius") });
			// The first major tick starts at 70% of the 150 radius at 135°, whose cosine is
			// -sqrt(0.5); X1 is measured from the centre.
			object tick = ((Array)Field(Find("Gauge.Scale"), "majorTicks")).GetValue(0);
			Assert.Equal(-0.7 * 150 * Math.Sqrt(0.5), (float)tick.GetType().GetProperty("X1").GetValue(tick), 2);
			IEnumerable labels = (IEnumerable)Field(Find("Gauge.Labels"), "LabelPointList");
			// NumLabels 10 means ten steps and eleven labels.
			Assert.Equal("0 10 20 30 40 50 60 70 80 90 100", string.Join(" ", labels.Cast<object>().Select(l => Field(l, "labelStr"))));
			Bitmap shot = screen.Draw();
			// The gauge box starts at (20, 20): (170, 312) is 142 below the centre (170, 170), in
			// the 90° gap; (212, 212) lies 42 right and 42 down, on the 45° needle.
			Assert.Equal(0xFF1E2A36u, Pixel(shot, 170, 312)); // in the gap of the shell
			Assert.Equal(0xFF33414Fu, Pixel(shot, 170, 30)); // shell
			Assert.Equal(0xFFFF5050u, Pixel(shot, 212, 212)); // needle at 45°
		}

		[Fact]
		public void BarsSliderAndLinearScalesFollowTheValue()
		{
			screen.Draw(); // a value that came before the bar view is applied on the first draw
			// Vertical bar from the middle of a 270 high inset: 40 % reaches down to 162
			RectF clip = Find("VBar.Inset.Bar").ClipRect;
			// The VBar inset is 270 high with its middle, value 50, at 135; 40 is 10% below, 27
			// px, so 162; 80 is 30% above, 81 px, so 54.
			Assert.Equal(new[] { 135f, 162f }, new[] { clip.Top, clip.Bottom });
			// The HBar inset is 378 wide: 40% is 151.2 and 80% is 302.4; the slider's 400-wide
			// inset gives 160, and its 40-wide marker centres there at 140, later 300.
			Assert.Equal(151.2f, Find("HBar.Inset.Bar").ClipRect.Right, 2);
			Assert.Equal(160f, Find("Slider.Foreground.Inset.Bar").ClipRect.Right, 2);
			Assert.Equal(140f, Find("Slider.Foreground.Inset.Marker").x);
			Set("Level", 80);
			clip = Find("VBar.Inset.Bar").ClipRect;
			Assert.Equal(new[] { 54f, 135f }, new[] { clip.Top, clip.Bottom });
			Assert.Equal(302.4f, Find("HBar.Inset.Bar").ClipRect.Right, 2);
			Assert.Equal(300f, Find("Slider.Foreground.Inset.Marker").x);
			Assert.Equal(54f, Find("VBar.Inset.Marker").y + Find("VBar.Inset.Marker").height / 2, 2); // marker centred on the bar's end
			float[] ticks = (float[])Field(Find("LScale"), "mMajorTickPointList");
			// 420 wide with 5 divisions gives a tick every 84 px; each tick takes four floats, x1,
			// y1, x2, y2, and spans the full 30 px height.
			Assert.Equal(new[] { 0f, 84, 168, 252, 336, 420 }, Enumerable.Range(0, 6).Select(i => (float)Math.Round(ticks[i * 4], 3)));
			Assert.Equal(new[] { 0f, 30f }, new[] { ticks[1], ticks[3] });
			// Five labels over 0..500 give six texts.
			Assert.Equal(new[] { "0", "100", "200", "300", "400", "500" }, (List<string>)Field(Find("LLabels"), "mLabelTextList"));
		}

		[Fact]
		public void BarMarkerOffsetAndScaleTicksKeepTheirSizes()
		{
			// A marker 64.8 high on a bar 43.2 high sits a quarter of the difference above the top, in any culture
			DisplayObjectView bar = Find("HBar");
			// On HBar the inset is 108 high: the bar's 40% is 43.2 and the marker's 60% is 64.8,
			// so a quarter of the 21.6 difference puts it at -5.4. UpdateElementLayouts is
			// private, so it is called by reflection, on the UI thread under de-DE, and the
			// culture is restored after.
			TestApp.OnUi(() => {
				System.Globalization.CultureInfo saved = System.Globalization.CultureInfo.CurrentCulture;
				System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
				try {
					bar.coreStruct.SetMemberStringValue("BarPosition", "Top");
					bar.GetType().GetMethod("UpdateElementLayouts", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(bar, null);
				} finally {
					System.Globalization.CultureInfo.CurrentCulture = saved;
				}
			});
			screen.Draw();
			Assert.Equal(-5.4f, Find("HBar.Inset.Marker").y, 2);

			// Centred minor ticks of full length span the band, 70-82 % of the 150 radius
			DisplayObjectView scale = Find("Gauge.Scale");
			TestApp.OnUi(() => {
				// Centred at 100% length, the minor tick spans the band from 70% to 82% of 150,
				// that is 105 to 123 from the centre, as the distances of its ends show.
				scale.coreStruct.SetMemberStringValue("MinorTickAlignment", "Center");
				scale.coreStruct.SetMemberFloatValue("MinorTickStrokeLength", 100);
			});
			object tick = ((Array)Field(scale, "minorTicks")).GetValue(1);
			float[] ends = new[] { "X1", "Y1", "X2", "Y2" }.Select(p => (float)tick.GetType().GetProperty(p).GetValue(tick)).ToArray();
			Assert.Equal(new[] { 123.0, 105.0 }, new[] { Math.Sqrt(ends[0] * ends[0] + ends[1] * ends[1]), Math.Sqrt(ends[2] * ends[2] + ends[3] * ends[3]) }.Select(r => Math.Round(r, 2)));
			// A scale that sets nothing of its minor ticks draws its major ones
			Assert.Equal(0xFFFF00FFu, Pixel(screen.Draw(), 685, 675));
		}

		[Fact]
		public void ShellOpensItsGapAgainAfterABorderTooWideForIt()
		{
			// Shell2 spans 980..1260 by 20..300; (1120, 290) is 130 below its centre, in the gap
			// of the 240° sweep. Border 200 fills it, and going back to 10 must open it again.
			Assert.Equal(0xFF1E2A36u, Pixel(screen.Draw(), 1120, 290));
			Set("Border", 200);
			Assert.Equal(0xFF445566u, Pixel(screen.Draw(), 1120, 290));
			Set("Border", 10);
			Assert.Equal(0xFF1E2A36u, Pixel(screen.Draw(), 1120, 290));
		}

		[Fact]
		public void SwitchFitsItsIconAndShowsTheImageOfItsState()
		{
			// 200x120 switch, 50x50 icon: fit ratio 2.4 times ImageScale (default 100)
			Assert.Equal(144f, Member("Switch.Icon", "Scale"), 2);
			// min(200 / 50, 120 / 50) = 2.4; Switch's ImageScale 60 gives 144, Switch2 without one
			// gives 240.
			Assert.Equal(240f, Member("Switch2.Icon", "Scale"), 2);
			// Sw has no Value, so index 0, Off, shows first.
			Assert.True(Find("Switch.State.Off").isVisible && !Find("Switch.State.On").isVisible);
			Set("Sw", 1);
			Assert.True(!Find("Switch.State.Off").isVisible && Find("Switch.State.On").isVisible);
			// (530, 270) lies inside Switch, now drawn in On's colour.
			Assert.Equal(0xFF28C850u, Pixel(screen.Draw(), 530, 270));
		}

		[Fact]
		public void SelectorShowsOnlyTheSelectedChild()
		{
			// Sel starts at 1; each Set leaves only that index visible.
			Assert.Equal(new[] { false, true, false }, new[] { "Sel.S0", "Sel.S1", "Sel.S2" }.Select(p => Find(p).isVisible));
			Set("Sel", 2);
			Assert.Equal(new[] { false, false, true }, new[] { "Sel.S0", "Sel.S1", "Sel.S2" }.Select(p => Find(p).isVisible));
			Set("Sel", 0);
			Assert.Equal(new[] { true, false, false }, new[] { "Sel.S0", "Sel.S1", "Sel.S2" }.Select(p => Find(p).isVisible));
			// (860, 320) lies inside Sel, which now shows S0's colour.
			Assert.Equal(0xFFC03030u, Pixel(screen.Draw(), 860, 320));
		}

		[Fact]
		public void QueuedSelectorShowsEachSelectionForADraw()
		{
			SelectorView sel = (SelectorView)Find("Queued");
			screen.Draw();
			TestApp.OnUi(() => {
				// All five values are set in one UI call, before any further draw.
				foreach (int i in new[] { 2, 1, 0, 1, 2 })
					Global.Project.Variables["Q"].Value.SetIntValue(i);
			});
			// A draw of the stand-in takes up to three frames, one entry each; the last two wait for
			// the next draw instead of passing unseen in between.
			List<int> shown = new List<int>();
			for (int draw = 0; draw < 2; draw++) {
				screen.Draw();
				System.Threading.Thread.Sleep(100);
				TestApp.OnUi(() => shown.Add(sel.renderIndex));
			}
			// The first draw ends on 0 and the second on the last value, 2.
			Assert.Equal(new[] { 0, 2 }, shown);
		}

		[Fact]
		public void GroupsPartAndCalloutDrawTheirChildren()
		{
			Bitmap shot = screen.Draw();
			// Grp's ellipse covers 120..220 by 380..480 on screen; (420, 430) is inside both layer
			// children, so the one listed later is on top; (295, 545) falls on the hidden Bad, so
			// Bg shows.
			Assert.Equal(0xFFE0E0FFu, Pixel(shot, 170, 430)); // group's ellipse
			Assert.Equal(0xFF504070u, Pixel(shot, 30, 370));
			Assert.Equal(0xFFFF9060u, Pixel(shot, 420, 430)); // layer group's upper child
			Assert.Equal(0xFF406050u, Pixel(shot, 295, 545)); // part's quality indicator hidden
			Assert.Equal(0xFFFFF0B0u, Pixel(shot, 1120, 430)); // callout's pointer below its box
			Assert.Equal(0xFF1E2A36u, Pixel(shot, 1000, 430));
		}

		[Fact]
		public void WebWidgetShowsItsBoundUrlAboveThePanel()
		{
			HtmlWebView web = (HtmlWebView)Find("Web");
			// The native web view is a child of the panel's overlay view rather than drawn into
			// the panel; (1000, 700) is inside the web box and shows white.
			Assert.Same(Global.Activity.currPanelView.nativeView.OverlayView, web.GetWebView().Parent);
			Assert.Equal("http://example.test/a", web.GetWebView().Url);
			Assert.Equal(0xFFFFFFFFu, Pixel(screen.Draw(), 1000, 700));
			TestApp.OnUi(() => Global.Project.Variables["Url"].Value.SetStringValue("http://example.test/b"));
			// The new URL is awaited rather than read at once.
			TestApp.WaitFor(() => web.GetWebView().Url == "http://example.test/b");
		}
	}
}
