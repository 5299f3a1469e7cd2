/*
 * Draws the tick marks of a circular gauge scale. UpdateMember turns core members into angles,
 * radii, division counts and paints. Geometry changes set PathIsDirty and paint-only changes set
 * NeedsRedraw. CreatePath rebuilds both tick arrays while PathIsDirty is set, storing each tick as
 * a line segment relative to the view's centre. Draw translates the canvas to that centre and
 * strokes each array with its own paint, skipping an array whose paint was never created.
 */
using System;
using Android.Graphics;
using Android.Graphics.Drawables.Shapes;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using HMI.Core;
using HMI.Layouts;
using HMI.Utils;

namespace HMI.Views
{
	/// <summary>
	/// Gauge scale made of major ticks spanning the ring between the inner and outer radius, and
	/// shorter minor ticks placed between them.
	/// </summary>
	class CircularScaleView : PaintedPathView
	{
		public int majorTickDivisions;
		public int minorTickDivisions;

		/// <summary>
		/// Radii are percentages of half the view's screen-converted width, so 100 reaches the left
		/// and right edges.
		/// </summary>
		public float innerRadiusPercent;
		public float outerRadiusPercent;

		public float startAngle;
		public float endAngle;
		public float rotationAngle;
		public float sweepAngle;

		/// <summary>
		/// Radian copies of the angles, refreshed together with the degree values by
		/// CalculateBaseAngles.
		/// </summary>
		public float startAngleRadians;
		public float endAngleRadians;

		/// <summary>
		/// Centre in design units; DrawTicks converts it to screen size when translating the
		/// canvas.
		/// </summary>
		public float centerX;
		public float centerY;

		public float majorTickThickness;
		public Paint majorTickPaint;
		TickPoint[] majorTicks;

		public CircularVertAlign minorTickVertAlign;
		public float minorTickThickness;
		public float minorTickLengthPercent;
		public Paint minorTickPaint;
		TickPoint[] minorTicks;

		public CircularScaleView(CoreStruct coreStruct, DisplayObjectView theParentView = null)
			: base(coreStruct, theParentView)
		{ }

		#region Update
		/// <summary>
		/// Members that move or resize ticks set PathIsDirty so the next CreatePath recomputes the
		/// segments. Width and colour changes only touch the paints and request a redraw. A failing
		/// cast or conversion is caught and logged, leaving the fields set before the failure
		/// unchanged.
		/// </summary>
		public override void UpdateMember(CoreObject member)
		{
			base.UpdateMember(member);
			try {
				switch (member.Name) {
				case "X": 
				case "Y":
					PathIsDirty = true;
					break;
				case "Width":
					centerX = width * 0.5f;
					PathIsDirty = true;
					break;
				case "Height":
					centerY = height * 0.5f;
					PathIsDirty = true;
					break;
				case "RotationAngle":
					// Rotation and sweep both feed the start and end angles, so either change
					// recalculates them.
					rotationAngle = ((CoreValue)member).ValueAsFloat();
					CalculateBaseAngles();
					PathIsDirty = true;
					break;
				case "SweepAngle":
					sweepAngle = ((CoreValue)member).ValueAsFloat();
					CalculateBaseAngles();
					PathIsDirty = true;
					break;
				case "InnerRadius":
					innerRadiusPercent = ((CoreValue)member).ValueAsFloat();
					PathIsDirty = true;
					break;
				case "OuterRadius":
					outerRadiusPercent = ((CoreValue)member).ValueAsFloat();
					PathIsDirty = true;
					break;
				case "MajorTickDivisions":
					majorTickDivisions = ((CoreValue)member).ValueAsInt();
					PathIsDirty = true;
					break;
				case "MajorTickStrokeWidth":
					majorTickThickness = ((CoreValue)member).ValueAsFloat();
					AllocateMajorTickPaint();
					AllocateMajorTickPaint();
					// Thickness is stored in design units and converted to screen pixels for the
					// stroke.
					majorTickPaint.StrokeWidth = Util.ConvertToScreenSize(majorTickThickness);
					NeedsRedraw = true;
					break;
				case "MajorTickStrokeColor":
					// The colour may be given by reference; a value that does not resolve to a
					// colour leaves the paint, and its existence, as it was.
					CoreValue majorTickStrokeColor = CoreValueRef.DereferenceValue(((CoreValue)member));
					if (majorTickStrokeColor is CoreValueColor) {
						AllocateMajorTickPaint();
						ApplyColorToPaint(majorTickStrokeColor as CoreValueColor, majorTickPaint);
					}
					NeedsRedraw = true;
					break;
				case "MinorTickDivisions":
					minorTickDivisions = ((CoreValue)member).ValueAsInt();
					PathIsDirty = true;
					break;
				case "MinorTickStrokeWidth":
					minorTickThickness = ((CoreValue)member).ValueAsFloat();
					AllocateMinorTickPaint();
					minorTickPaint.StrokeWidth = Util.ConvertToScreenSize(minorTickThickness);
					NeedsRedraw = true;
					break;
				case "MinorTickStrokeColor":
					CoreValue minorTickStrokeColor = CoreValueRef.DereferenceValue(((CoreValue)member));
					if (minorTickStrokeColor is CoreValueColor) {
						AllocateMinorTickPaint();
						ApplyColorToPaint(minorTickStrokeColor as CoreValueColor, minorTickPaint);
					}
					NeedsRedraw = true;
					break;
				case "MinorTickStrokeLength":
					minorTickLengthPercent = ((CoreValue)member).ValueAsFloat();
					PathIsDirty = true;
					break;
				case "MinorTickAlignment":
					// Alignment is parsed from text; it decides whether minor ticks hang from the
					// inner edge, the outer edge or the ring's middle.
					minorTickVertAlign = Enums.ParseCircularVertAlign(((CoreValue)member).ValueAsString());
					PathIsDirty = true;
					break;
				}
			} catch (System.Exception) {
				Trace.Debug("Error in UpdateMember() for CircularScaleView");
			}
		}

		void CalculateBaseAngles()
		{
			// the startAngle takes the sweepAngle into account
			startAngle = (float)Util.CalculateStartAngleFromSweepAndRotation(rotationAngle, sweepAngle);
			// The end angle is the start plus the sweep, so the ticks always run from
			// startAngleRadians toward endAngleRadians. For example, a start of 135 and a sweep of
			// 270 end at 405 degrees.
			startAngleRadians = Util.DegreesToRadians(startAngle);
			endAngle = startAngle + sweepAngle;
			endAngleRadians = Util.DegreesToRadians(endAngle);
		}
		#endregion

		#region View
		/// <summary>
		/// Paints are created lazily, so a tick set with neither width nor colour set has a null
		/// paint and is not drawn.
		/// </summary>
		protected void AllocateMajorTickPaint()
		{
			if (majorTickPaint == null) {
				majorTickPaint = new Paint();
			}
		}

		protected void AllocateMinorTickPaint()
		{
			if (minorTickPaint == null) {
				minorTickPaint = new Paint();
			}
		}

		/// <summary>
		/// Rebuilds the tick geometry only when a member update has marked it dirty, then clears
		/// the flag so later calls reuse the arrays.
		/// </summary>
		protected override void CreatePath()
		{
			if (!PathIsDirty)
				return;

			BuildMajorTicks();
			BuildMinorTicks();

			PathIsDirty = false;
		}

		/// <summary>
		/// Builds majorTickDivisions + 1 ticks, so both ends of the sweep get a tick. With 4
		/// divisions and a 270 degree sweep, ticks fall every 67.5 degrees.
		/// </summary>
		void BuildMajorTicks()
		{
			majorTicks = new TickPoint[(majorTickDivisions + 1)];

			float sweepRadians = endAngleRadians - startAngleRadians;
			// Example: a screen width of 200 and an InnerRadius of 80 give 0.8 × 200 / 2 = 80
			// pixels.
			float innerPercentRadius = innerRadiusPercent / 100 * Util.ConvertToScreenSize(width) / 2;
			float outerPercentRadius = outerRadiusPercent / 100 * Util.ConvertToScreenSize(width) / 2;

			for (int i = 0; i < majorTickDivisions + 1; i++) {
				float posPercent = (float)i / (float)majorTickDivisions; // the percentage along the circumference of the entire gauge

				float tickAngleRadians = startAngleRadians + (sweepRadians * posPercent);
				float cosTick = (float)Math.Cos(tickAngleRadians);             // The sin and cos used to position the needle need to be flipped
				float sinTick = (float)Math.Sin(tickAngleRadians);

				float tickInnerPosX = innerPercentRadius * cosTick;
				float tickInnerPosY = innerPercentRadius * sinTick;
				float tickOuterPosX = outerPercentRadius * cosTick;
				float tickOuterPosY = outerPercentRadius * sinTick;

				// TickPoint takes x values before y values: inner x, outer x, inner y, outer y.
				majorTicks[i] = new TickPoint(tickInnerPosX, tickOuterPosX, tickInnerPosY, tickOuterPosY);
			}
		}

		/// <summary>
		/// One slot per minor step across the whole sweep. With 4 major and 5 minor divisions there
		/// are 21 slots. Slots 0, 5, 10, 15 and 20 coincide with major ticks and stay zero-length
		/// segments at the centre.
		/// </summary>
		void BuildMinorTicks()
		{
			minorTicks = new TickPoint[(majorTickDivisions * minorTickDivisions) + 1];
			float sweepRadians = endAngleRadians - startAngleRadians;

			// Minor tick length is a share of the ring width. An outer radius of 90, inner of 70
			// and length of 50 give (90 − 70) × 0.5 = 10 percent, halved to 5 for centred ticks.
			float totalTickLengthPercent = (outerRadiusPercent - innerRadiusPercent) * (minorTickLengthPercent / 100);
			float halfTickLengthPercent = totalTickLengthPercent / 2;

			float radiusInPixels = Util.ConvertToScreenSize(width) / 2;

			int totalTicks = (majorTickDivisions * minorTickDivisions) + 1;
			for (int i = 0; i < totalTicks; i++) {
				float x1 = 0;	// inner
				float nextX1 = 0;
				float y1 = 0;
				float nextY1 = 0;

				// Don't create minor ticks at the i % minorTickDivisions division lines, nor any
				// when there are no minor divisions
				if (minorTickDivisions == 0 || i % minorTickDivisions == 0) {
					// Do nothing. All rows already default to <x,y,x,y> = <0,0,0,0>
				} else {
					// create the ticks at the next position.
					float posPercent = (float)i / (float)(totalTicks - 1); // the percentage along the circumference of the entire gauge
					// With 21 slots, slot 3 sits at 3/20 of the sweep from the start angle.
					float tickAngleRadians = startAngleRadians + (sweepRadians * posPercent);
					float cosTick = (float)Math.Cos(tickAngleRadians);             // The sin and cos used to position the needle need to be flipped
					float sinTick = (float)Math.Sin(tickAngleRadians);

					switch (minorTickVertAlign) {
					case CircularVertAlign.Inner:			// |
						// Inner alignment runs outward from the inner radius. With the example
						// values, that is from 70 to 80 percent of the radius.
						x1 = (innerRadiusPercent / 100 * radiusInPixels) * cosTick;
						y1 = (innerRadiusPercent / 100 * radiusInPixels) * sinTick;
						nextX1 = ((innerRadiusPercent + totalTickLengthPercent) / 100 * radiusInPixels) * cosTick;
						nextY1 = ((innerRadiusPercent + totalTickLengthPercent) / 100 * radiusInPixels) * sinTick;
						break;
					case CircularVertAlign.Center:      // |
						totalTickLengthPercent /= 2;
						// Centre alignment straddles the ring's midpoint. With the example values,
						// the tick runs from 80 + 5 = 85 to 80 − 5 = 75 percent.
						x1 = (((outerRadiusPercent + innerRadiusPercent) / 2 + halfTickLengthPercent) / 100 * radiusInPixels) * cosTick;
						y1 = (((outerRadiusPercent + innerRadiusPercent) / 2 + halfTickLengthPercent) / 100 * radiusInPixels) * sinTick;
						nextX1 = (((outerRadiusPercent + innerRadiusPercent) / 2 - halfTickLengthPercent) / 100 * radiusInPixels) * cosTick;
						nextY1 = (((outerRadiusPercent + innerRadiusPercent) / 2 - halfTickLengthPercent) / 100 * radiusInPixels) * sinTick;
						break;
					case CircularVertAlign.Outer:
						// Outer alignment runs inward from the outer radius. With the example
						// values, that is from 90 to 80 percent.
						x1 = ((outerRadiusPercent) / 100 * radiusInPixels) * cosTick; // outer
						y1 = ((outerRadiusPercent) / 100 * radiusInPixels) * sinTick;
						nextX1 = ((outerRadiusPercent - totalTickLengthPercent) / 100 * radiusInPixels) * cosTick;
						nextY1 = ((outerRadiusPercent - totalTickLengthPercent) / 100 * radiusInPixels) * sinTick;
						break;
					default:
						return;
					}
				}
				// populate the TickPoint data structure
				minorTicks[i] = new TickPoint(x1, nextX1, y1, nextY1);
			}
		}
		#endregion

		#region Drawing
		/// <summary>
		/// Major ticks are stroked before minor ticks, so minor ticks paint over them where they
		/// overlap.
		/// </summary>
		public override void Draw(Canvas canvas)
		{
			DrawTicks(canvas, majorTicks, majorTickPaint);
			DrawTicks(canvas, minorTicks, minorTickPaint);
		}

		/// <summary>
		/// Tick coordinates are relative to the centre, so the canvas is shifted there. Save and
		/// Restore keep that shift from leaking into later drawing.
		/// </summary>
		protected void DrawTicks(Canvas canvas, TickPoint[] tickArray, Paint paint)
		{
			// Ticks with neither a stroke width nor a colour set have no paint and are not drawn.
			if (paint == null)
				return;
			canvas.Save();
			// translate the center of the object to 0,0 to make the dial calculations easier
			canvas.Translate(Util.ConvertToScreenSize(centerX), Util.ConvertToScreenSize(centerY));

			// don't need to preprocess these, this is quick enough to run on every redraw that it'll be remain pretty snappy.
			for (int i = 0; i < tickArray.Length; i++) {
				TickPoint tick = tickArray[i];

				// Now draw the path to the canvas
				canvas.DrawLine(tick.X1, tick.Y1, tick.X2, tick.Y2, paint);
			}

			canvas.Restore();
		}
		#endregion

		/// <summary>
		/// Paints are released and nulled before the base cleanup, so any later DrawTicks call
		/// returns early on the null paint.
		/// </summary>
		public override void Dispose()
		{
			if (!_disposed) {
				if (majorTickPaint != null) {
					majorTickPaint.Dispose();
					majorTickPaint = null;
				}
				if (minorTickPaint != null) {
					minorTickPaint.Dispose();
					minorTickPaint = null;
				}
			}
			base.Dispose();
		}

		/// <summary>
		/// One tick as a line from (X1, Y1) to (X2, Y2) in centre-relative screen pixels.
		/// </summary>
		protected class TickPoint
		{
			public float X1 { get; set; }
			public float X2 { get; set; }
			public float Y1 { get; set; }
			public float Y2 { get; set; }

			public TickPoint(float x1, float x2, float y1, float y2)
			{
				X1 = x1;
				X2 = x2;
				Y1 = y1;
				Y2 = y2;
			}
		}
	}
}
