/*
 * Draws the major and minor tick marks of a linear scale, horizontal or vertical, over the view's
 * width and height. Geometry-related member changes set PathIsDirty, and CreatePath then rebuilds
 * flat arrays of line segments, four floats per tick, only while that flag is set. Colors are kept
 * as core color values and applied at draw time, so a color change needs no rebuild. A gradient
 * color draws each tick as a filled rectangle with its own gradient, and a solid color draws all
 * ticks of a kind in one DrawLines call.
 */
using System;
using Android.Graphics;
using Android.Views;
using HMI.Core;
using HMI.DataHandling;
using HMI.Layouts;
using HMI.Utils;

namespace HMI.Views
{
	internal class LinearScaleView : PaintedPathView
	{
		public int majorTickDivisions;
		public int minorTickDivisions;
		public float majorTickThickness;
		public Paint majorTickPaint;
		public HorizAlign minorTickHorizAlign;
		public VertAlign minorTickVertAlign;
		public float minorTickThickness;
		public float minorTickLengthPercent;
		public Paint minorTickPaint;
		public Orientation orientation;
		float[] mMajorTickPointList;
		float[] mMinorTickPointList;
		private CoreValueColor mMajorTickColor;
		private CoreValueColor mMinorTickColor;

		public LinearScaleView(CoreStruct coreStruct, DisplayObjectView theParentView = null)
			: base(coreStruct, theParentView)
		{
		}

		public override void UpdateMember(CoreObject member)
		{
			base.UpdateMember(member);
			try
			{
				switch (member.Name)
				{
					case "X":
					case "Y":
					case "Width":
					case "Height":
						PathIsDirty = true;
						break;

					case "Orientation":
						orientation = Enums.ParseOrientation(((CoreValue)member).ValueAsString(false));
						PathIsDirty = true;
						break;

					case "MajorTickDivisions":
						majorTickDivisions = ((CoreValue)member).ValueAsInt();
						PathIsDirty = true;
						break;

					case "MajorTickStrokeWidth":
						majorTickThickness = ((CoreValue)member).ValueAsFloat();
						PathIsDirty = true;
						break;

					case "MajorTickStrokeColor":
						// References are resolved to their value; a result that is not a color is
						// ignored, leaving the previous color and paint.
						CoreValue mts = CoreValueRef.DereferenceValue((CoreValue)member);

						if (mts is CoreValueColor)
						{
							AllocateMajorTickPaint();

							mMajorTickColor = mts as CoreValueColor;
						}

						break;

					case "MinorTickDivisions":
						minorTickDivisions = ((CoreValue)member).ValueAsInt();
						PathIsDirty = true;
						break;


					case "MinorTickStrokeWidth":
						minorTickThickness = ((CoreValue)member).ValueAsFloat();
						PathIsDirty = true;
						break;

					case "MinorTickStrokeColor":
						CoreValue mis = CoreValueRef.DereferenceValue((CoreValue)member);

						if (mis is CoreValueColor)
						{
							AllocateMinorTickPaint();

							mMinorTickColor = mis as CoreValueColor;
						}
						break;

					case "MinorTickStrokeLength":
						minorTickLengthPercent = ((CoreValue)member).ValueAsFloat();
						PathIsDirty = true;
						break;

					case "MinorTickAlignment":
						// Which alignment field is set depends on the orientation known at this
						// moment, so Orientation has to be applied before MinorTickAlignment or
						// the value lands in the field the current orientation does not read.
						if (orientation == Orientation.Horizontal)
						{
							minorTickVertAlign = Enums.ParseVertAlign(((CoreValue)member).ValueAsString(false));
						}
						else
						{
							minorTickHorizAlign = Enums.ParseHorizAlign(((CoreValue)member).ValueAsString(false));
						}
						PathIsDirty = true;
						break;
				}
			}
			catch (Exception)
			{
				Trace.Debug("Error in UpdateMember() for LinearScaleView");
			}
		}

		protected void AllocateMajorTickPaint()
		{
			// Paints are created once and reused; later color changes only swap the stored color.
			if (majorTickPaint == null)
			{
				majorTickPaint = new Paint();
				majorTickPaint.AntiAlias = true;
			}
		}

		protected void AllocateMinorTickPaint()
		{
			if (minorTickPaint == null)
			{
				minorTickPaint = new Paint();
				minorTickPaint.AntiAlias = true;
			}
		}
		protected override void CreatePath()
		{
			if (!PathIsDirty)
			{
				return;
			}

			switch (orientation)
			{
				case Orientation.Horizontal:
					BuildMajorTickListHoriz();
					BuildMinorTickListHoriz();
					break;

				case Orientation.Vertical:
					BuildMajorTickListVert();
					BuildMinorTickListVert();
					break;
			}

			PathIsDirty = false;
		}

		protected void BuildMajorTickListHoriz()
		{
			// One tick per division boundary with both ends included: e.g. 4 divisions over a
			// width of 200 put full-height ticks at x 0, 50, 100, 150 and 200.
			mMajorTickPointList = new float[(majorTickDivisions + 1) * 4];

			for (int i = 0; i < majorTickDivisions + 1; ++i)
			{
				float x = (float)i / (float)majorTickDivisions *
							Util.ConvertToScreenSize(width);
				mMajorTickPointList[i * 4] = mMajorTickPointList[i * 4 + 2] = x;

				mMajorTickPointList[i * 4 + 1] = 0;
				mMajorTickPointList[i * 4 + 3] = Util.ConvertToScreenSize(height);
			}
		}

		protected void BuildMajorTickListVert()
		{
			mMajorTickPointList = new float[(majorTickDivisions + 1) * 4];

			for (int i = 0; i < majorTickDivisions + 1; ++i)
			{
				// Ticks run from the top edge downward, each spanning the full width.
				float y = (float)i / (float)majorTickDivisions *
							Util.ConvertToScreenSize(height);
				mMajorTickPointList[i * 4 + 1] = mMajorTickPointList[i * 4 + 3] = y;

				mMajorTickPointList[i * 4] = 0;
				mMajorTickPointList[i * 4 + 2] = Util.ConvertToScreenSize(width);
			}
		}

		protected void BuildMinorTickListHoriz()
		{
			// Counts every sub-division boundary, including those under major ticks, which the
			// array leaves out. With 4 major and 5 minor divisions, 21 positions lie at i/20 of
			// the width; i = 0 and the multiples of 5 are skipped, leaving 16 ticks and 64 floats.
			int minorTickListCount =
			  minorTickDivisions * majorTickDivisions + 1;

			mMinorTickPointList = new float[(minorTickListCount - (majorTickDivisions + 1)) * 4];

			// will only apply if not shortened 
			float minorTickHeight = Util.ConvertToScreenSize(height) * (minorTickLengthPercent / 100f);

			float y, y2;

			// Minor tick length is a percentage of the height; e.g. height 40 at 25 gives 10, and
			// Middle, also the default, places the tick from y 15 to 25.
			switch (minorTickVertAlign)
			{
				case VertAlign.Top:
					{
						y = 0;
					}
					break;
				case VertAlign.Bottom:
					{
						y = Util.ConvertToScreenSize(height) - minorTickHeight;
					}
					break;
				case VertAlign.Middle:
				default:
					{
						y = Util.ConvertToScreenSize(height) / 2f - (minorTickHeight / 2f);
					}
					break;
			}

			y2 = y + minorTickHeight;

			int pointListIndex = 0;

			for (int i = 1; i < minorTickListCount; ++i)
			{
				// remove the major divisions
				if (i % (minorTickDivisions) != 0)
				{
					// Positions are fractions of the whole scale, so minor and major ticks share
					// one spacing.
					float x = ((float)i / ((float)minorTickListCount - 1)) * Util.ConvertToScreenSize(width);

					mMinorTickPointList[pointListIndex] = mMinorTickPointList[pointListIndex + 2] = x;

					mMinorTickPointList[pointListIndex + 1] = y;
					mMinorTickPointList[pointListIndex + 3] = y2;

					pointListIndex = pointListIndex + 4;
				}
			}
		}

		protected void BuildMinorTickListVert()
		{
			int minorTickListCount =
				minorTickDivisions * majorTickDivisions + 1;


			mMinorTickPointList = new float[(minorTickListCount - (majorTickDivisions + 1)) * 4];

			// will only apply if not shortened 
			float minorTickWidth = Util.ConvertToScreenSize(width) * (minorTickLengthPercent / 100f);

			// Same layout as the horizontal case with the axes swapped: the length is a percentage
			// of the width, aligned left, right or, by default, centered.
			float x, x2;
			// middle is the default
			switch (minorTickHorizAlign)
			{
				case HorizAlign.Left:
					{
						x = 0;
					}
					break;

				case HorizAlign.Right:
					{
						x = Util.ConvertToScreenSize(width) - minorTickWidth;
					}
					break;

				case HorizAlign.Center:
				default:
					{
						x = Util.ConvertToScreenSize(width) / 2 - (minorTickWidth / 2);
					}
					break;
			}
			x2 = x + minorTickWidth;

			int pointListIndex = 0;

			for (int i = 1; i < minorTickListCount; ++i)
			{
				// remove the major divisions
				if (i % (minorTickDivisions) != 0)
				{
					// Minor ticks, like the major ones, count from the top edge.
					float y = ((float)i / ((float)minorTickListCount - 1)) * Util.ConvertToScreenSize(height);
					mMinorTickPointList[pointListIndex + 1] = mMinorTickPointList[pointListIndex + 3] = y;

					mMinorTickPointList[pointListIndex] = x;
					mMinorTickPointList[pointListIndex + 2] = x2;

					pointListIndex = pointListIndex + 4;
				}
			}
		}

		public override void Draw(Canvas canvas)
		{
			DrawTicks(canvas, mMajorTickPointList, mMajorTickColor, majorTickPaint);
			DrawTicks(canvas, mMinorTickPointList, mMinorTickColor, minorTickPaint);
		}

		private void DrawTicks(Canvas canvas, float[] pointList, CoreValueColor coreValueColor, Paint paint)
		{
			float x, y, x2, y2;
			// The major and minor calls are told apart by array identity, which picks the matching
			// thickness.
			bool isMajor = pointList == mMajorTickPointList;

			if (coreValueColor.IsGradient)
			{
				paint.SetStyle(Paint.Style.FillAndStroke);
				paint.StrokeWidth = 0.5f; //Ugly hack to avoid unpainted areas within a gradient

				// With a gradient, each segment is drawn as a filled rectangle widened by half the
				// thickness on each side across the tick. In a horizontal scale x shrinks and x2
				// grows by that half while y stays; in a vertical one y and y2 change instead.
				for (int i = 0; i < pointList.Length; i = i + 4)
				{
					x = pointList[i];
					y = pointList[i + 1];
					x2 = pointList[i + 2];
					y2 = pointList[i + 3];

					// gradient hack to make it renders differently
					x = orientation == Orientation.Vertical ? x :
						x - (isMajor ? Util.ConvertToScreenSize(majorTickThickness) / 2 : Util.ConvertToScreenSize(minorTickThickness) / 2);

					y = orientation == Orientation.Horizontal ? y :
						y - (isMajor ? Util.ConvertToScreenSize(majorTickThickness) / 2 : Util.ConvertToScreenSize(minorTickThickness) / 2);

					x2 = orientation == Orientation.Vertical ? x2 :
						x2 + (isMajor ? Util.ConvertToScreenSize(majorTickThickness) / 2 : Util.ConvertToScreenSize(minorTickThickness) / 2);

					y2 = orientation == Orientation.Horizontal ? y2 :
						y2 + (isMajor ? Util.ConvertToScreenSize(majorTickThickness) / 2 : Util.ConvertToScreenSize(minorTickThickness) / 2);

					// Gradient start and end are fractions of this rectangle, so each tick gets
					// its own gradient; e.g. start (0,0) and end (0,1) run from its top to its
					// bottom.
					float w = x2 - x;
					float h = y2 - y;
					if (coreValueColor.IsGradient)
					{
						Shader shader = new LinearGradient(
							x + coreValueColor.GradientStart[0] * w,
							y + coreValueColor.GradientStart[1] * h,
							x + coreValueColor.GradientEnd[0] * w,
							y + coreValueColor.GradientEnd[1] * h,
							coreValueColor.GradientColors,
							coreValueColor.GradientPositions,
							Shader.TileMode.Clamp);
						paint.SetShader(shader);
						canvas.DrawRect(x, y, x2, y2, paint);
					}
				}
			}
			else
			{
				paint.SetStyle(Paint.Style.Stroke);
				paint.StrokeWidth = isMajor ? Util.ConvertToScreenSize(majorTickThickness) : Util.ConvertToScreenSize(minorTickThickness);
				// Clearing the shader matters because the same paint may still carry one from an
				// earlier gradient draw.
				paint.SetShader(null);
				paint.Color = new Color(coreValueColor.SolidColor);
				// DrawLines reads the array as consecutive x1, y1, x2, y2 groups, drawing every
				// tick of this kind in one call.
				canvas.DrawLines(pointList, paint);
			}
		}
	}
}
