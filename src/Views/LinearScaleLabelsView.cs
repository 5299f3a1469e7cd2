/*
 * Computes the text and placement of evenly spaced numeric labels along a horizontal or vertical
 * scale and draws them. Member changes set LabelViewIsDirty, and BuildLabels runs after
 * initialization and after each update, rebuilding only while that flag is set. Positions are
 * stored as offsets from the previous label, because Draw moves the canvas cumulatively with
 * Translate rather than drawing at absolute points.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Views;
using HMI.Core;
using HMI.DataHandling;
using HMI.Layouts;
using HMI.Utils;
using Util = HMI.Utils.Util;

namespace HMI.Views
{
	internal class LinearScaleLabelsView : TextView
	{
		public Orientation orientation;
		public int numLabels;
		public double minValue;
		public double maxValue;
		public bool reverseScaleDirection;
		public bool LabelViewIsDirty;

		List<PointF> mLabelPositionList;
		List<string> mLabelTextList;

		public LinearScaleLabelsView(CoreStruct coreStruct, DisplayObjectView theParentView = null)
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
						LabelViewIsDirty = true;
						break;

					case "Orientation":
						orientation = Enums.ParseOrientation(((CoreValue)member).ValueAsString(false));
						LabelViewIsDirty = true;
						break;

					case "NumLabels":
						// The member gives the number of intervals, and the end needs one more
						// label; e.g. 4 gives 5 labels at 0, 25, 50, 75 and 100 percent of the
						// range.
						numLabels = ((CoreValue)member).ValueAsInt() + 1;
						LabelViewIsDirty = true;
						break;

					case "MinValue":
						minValue = ((CoreValue)member).ValueAsDouble();
						LabelViewIsDirty = true;
						break;

					case "MaxValue":
						maxValue = ((CoreValue)member).ValueAsDouble();
						LabelViewIsDirty = true;
						break;

					case "ReverseScaleDirection":
						reverseScaleDirection = ((CoreValue)member).ValueAsBool();
						LabelViewIsDirty = true;
						break;
				}
			}
			catch (Exception)
			{
				Trace.Debug("Error in UpdateMember() for LinearScaleLabelsView");
			}
		}

		protected override void PostInitialize()
		{
			base.PostInitialize();
			BuildLabels();
		}

		public override void PostUpdate()
		{
			base.PostUpdate();
			BuildLabels();
		}

		private void BuildLabels()
		{
			if (!LabelViewIsDirty)
			{
				return;
			}

			fillPaint.AntiAlias = true;

			mLabelPositionList = new List<PointF>();
			mLabelTextList = new List<string>();

			// An orientation other than these two leaves both lists empty, so nothing is drawn.
			switch (orientation)
			{
				case Orientation.Horizontal:
					BuildLabelsHoriz();
					break;

				case Orientation.Vertical:
					BuildLabelsVert();
					break;
			}

			LabelViewIsDirty = false;
		}

		protected void BuildLabelsHoriz()
		{
			// the full raw range of the numbers
			double rangeSpan = maxValue - minValue;

			// previous position
			PointF prevPoint = new PointF();

			for (int labelIndex = 0; labelIndex < numLabels; ++labelIndex)
			{
				// compute this label's raw value and position on the scale
				double percentIntoRange = (double)labelIndex / (double)(numLabels - 1);
				float position = (float)percentIntoRange;
				// Reversing mirrors only the positions; values still run from min at index 0 to
				// max, so a reversed scale shows max at the left.
				if (reverseScaleDirection)
					position = 1 - position;
				float x = position * Util.ConvertToScreenSize(width);
				double value = minValue + percentIntoRange * rangeSpan;

				String textToDisplay;
				Rect textDimensions = GetLabelDimensions(value, out textToDisplay);
				mLabelTextList.Add(textToDisplay);

				// GetTextBounds measures from the baseline, so Top is negative; Top alignment
				// moves the baseline down by -Top to put the text's top edge at 0, and Bottom
				// lifts it so the text's bottom meets the height.
				float y = 0;
				switch (vertAlignment)
				{
					case VertAlign.Top:
						y = -textDimensions.Top;
						break;
					case VertAlign.Middle:
						y = (Util.ConvertToScreenSize(height) - textDimensions.Height()) / 2f - textDimensions.Top;
						break;
					case VertAlign.Bottom:
						y = Util.ConvertToScreenSize(height) - textDimensions.Bottom;
						break;
				}

				float xOffset = 0;
				// Left alignment makes the text end at the tick (it sits left of x), Right makes
				// it start there, and Center centers its bounds on x.
				switch (horizAlignment)
				{
					case HorizAlign.Left:
						xOffset = -textDimensions.Right;
						break;
					case HorizAlign.Center:
						xOffset = -textDimensions.Left - textDimensions.Width() / 2f;
						break;
					case HorizAlign.Right:
						xOffset = -textDimensions.Left;
						break;
				}

				float xPos = x + xOffset;

				// Stored as a delta from the previous label; e.g. labels at x 0, 50 and 100 are
				// stored as 0, 50 and 50.
				mLabelPositionList.Add(new PointF(xPos - prevPoint.X, y - prevPoint.Y));
				prevPoint = new PointF(xPos, y);
			}
		}

		protected void BuildLabelsVert()
		{
			// the full raw range of the numbers
			double rangeSpan = maxValue - minValue;

			// previous position
			PointF prevPoint = new PointF();

			for (int labelIndex = 0; labelIndex < numLabels; ++labelIndex)
			{
				// compute this label's raw value and position on the scale
				double percentIntoRange = (double)labelIndex / (double)(numLabels - 1);
				float position = (float)percentIntoRange;
				// Screen y grows downward, so without reversal positions are flipped to put the
				// minimum at the bottom; e.g. 3 labels on a height of 100 sit at y 100, 50 and 0
				// for min, middle and max.
				if (!reverseScaleDirection)
					position = 1 - position;
				float y = position * Util.ConvertToScreenSize(height);
				double value = minValue + percentIntoRange * rangeSpan;
				
				String textToDisplay;
				Rect textDimensions = GetLabelDimensions(value, out textToDisplay);
				mLabelTextList.Add(textToDisplay);

				float yOffset = 0;
				// Top places the text's bottom on the tick so it sits above it, Bottom hangs it
				// below the tick, and Middle centers its bounds on it.
				switch (vertAlignment)
				{
					case VertAlign.Top:
						yOffset = -textDimensions.Bottom;
						break;
					case VertAlign.Middle:
						yOffset = textDimensions.Height()/2f - textDimensions.Bottom;
						break;
					case VertAlign.Bottom:
						yOffset = -textDimensions.Top;
						break;
				}

				float x = 0;
				switch (horizAlignment)
				{
					case HorizAlign.Left:
						x = -textDimensions.Left;
						break;
					case HorizAlign.Center:
						x = (Util.ConvertToScreenSize(width) - textDimensions.Width()) / 2 - textDimensions.Left;
						break;
					case HorizAlign.Right:
						x = Util.ConvertToScreenSize(width) - textDimensions.Right;
						break;
				}

				float yPos = y + yOffset;

				mLabelPositionList.Add(new PointF(x - prevPoint.X, yPos - prevPoint.Y));
				prevPoint = new PointF(x, yPos);
			}
		}

		public override void Draw(Canvas canvas)
		{
			if (fillPaint == null)
			{
				return;
			}

			for (int i = 0; i < mLabelPositionList.Count; ++i)
			{
				var pair = mLabelPositionList[i];
				var textToDisplay = mLabelTextList[i];
				// Each translate accumulates, so after label i the canvas origin sits at that
				// label's absolute position and its text is drawn at 0,0.
				canvas.Translate(pair.X, pair.Y);
				canvas.DrawText(textToDisplay, 0, 0, tp);
			}
		}
		
		protected Rect GetLabelDimensions(double value, out string textToDisplay)
		{
			// Formats the value with the Integer data type and the view's decimal digits and
			// grouping, then measures it with fillPaint.
			textToDisplay = Util.FormatNumber(value, decimalDigits, enableDigitGrouping, DataType.Integer);
			Rect bounds = new Rect();
			fillPaint.GetTextBounds(textToDisplay, 0, textToDisplay.Length, bounds);
			return bounds;
		}
	}
}
