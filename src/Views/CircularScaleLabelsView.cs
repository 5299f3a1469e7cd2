/*
 * Draws the numeric labels around a circular scale. UpdateMember caches the range, count, angles,
 * radius, offset and orientation and marks the label set dirty. BuildLabels runs after
 * initialisation and after each update and turns these into a list of LabelPoint entries holding
 * text, position, anchor and rotation; Draw then paints that list with fillPaint.
 * CalculateBaseAngles keeps the start, end and sweep angles in degrees and radians in step
 * whenever the rotation or sweep changes.
 */
using System;
using System.Collections.Generic;

using Android.Graphics;

using HMI.Core;
using HMI.DataHandling;
using HMI.Utils;
using static HMI.Core.CoreObject;

namespace HMI.Views
{
   using Rect = Android.Graphics.Rect;

   /// <summary>
   /// Text view that places evenly spaced value labels along an arc.
   /// </summary>
   internal class CircularScaleLabelsView : TextView
   {
      #region Private Members

      protected int numLabels;
      protected double minValue;
      protected double maxValue;
      protected float startAngle;
      protected float endAngle;
      protected float rotationAngle;
      protected float sweepAngle;
      protected float startAngleRadians;
      protected float endAngleRadians;
      protected float sweepAngleRadians;
      protected float labelRadius;
      protected float labelOffset;
      protected bool reverseScaleDirection;
      protected CircularGaugeLabelOrientation labelOrientation;
      /// <summary>
      /// Precomputed labels read by DrawLabels; BuildLabels replaces them with a new list.
      /// </summary>
      private List<LabelPoint> LabelPointList;
      /// <summary>
      /// Set by any member that changes geometry or content; BuildLabels does nothing while it is
      /// false.
      /// </summary>
      private bool LabelViewIsDirty;

      #endregion

      #region Constructor, Destructor, Initialization

      public CircularScaleLabelsView(CoreStruct coreStruct, DisplayObjectView theParentView = null): base(coreStruct, theParentView)
      {
         // Makes sure the list exists, so DrawLabels and Dispose can iterate it before the first
         // build.
         if (LabelPointList is null)
         {
            LabelPointList = new List<LabelPoint>();
         }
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
               case "NumLabels":
                  // The member counts intervals, so one more label is needed to mark both ends:
                  // NumLabels 4 gives 5 labels at 0, 25, 50, 75 and 100 percent.
                  numLabels = ((CoreValue) member).ValueAsInt() + 1;
                  LabelViewIsDirty = true;
               break;
               case "MinValue":
                  minValue = ((CoreValue) member).ValueAsDouble();
                  LabelViewIsDirty = true;
               break;
               case "MaxValue":
                  maxValue = ((CoreValue) member).ValueAsDouble();
                  LabelViewIsDirty = true;
               break;
               case "ReverseScaleDirection":
                  reverseScaleDirection = ((CoreValue) member).ValueAsBool();
                  LabelViewIsDirty = true;
               break;
               case "LabelOrientation":
                  labelOrientation = Enums.ParseCircularGaugeLabelRotation(((CoreValue) member).ValueAsString());
                  LabelViewIsDirty = true;
               break;
               case "LabelOffset":
                  labelOffset = ((CoreValue) member).ValueAsFloat();
                  LabelViewIsDirty = true;
               break;
               case "RotationAngle":
                  rotationAngle = ((CoreValue) member).ValueAsFloat();
                  LabelViewIsDirty = true;
                  // The radian angles are refreshed at once, so BuildLabels sees the new arc.
                  CalculateBaseAngles();
               break;
               case "SweepAngle":
                  sweepAngle = ((CoreValue) member).ValueAsFloat();
                  LabelViewIsDirty = true;
                  CalculateBaseAngles();
               break;
               case "Radius":
                  labelRadius = ((CoreValue) member).ValueAsFloat();
                  LabelViewIsDirty = true;
               break;
            }
         }
         catch (Exception e)
         {
            Utils.Trace.Debug("Error in UpdateMember() for CircularScaleLabelsView");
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

      private void CalculateBaseAngles()
      {
         // endAngle is start plus sweep and is not wrapped to 360.
         startAngle = (float)(Util.CalculateStartAngleFromSweepAndRotation(rotationAngle, sweepAngle));
         startAngleRadians = Util.DegreesToRadians(startAngle);
         endAngle = startAngle + sweepAngle;
         endAngleRadians = Util.DegreesToRadians(endAngle);
         sweepAngleRadians = Util.DegreesToRadians(sweepAngle);
      }

      #endregion

      public override void Draw(Canvas context)
      {
         DrawLabels(context);
      }

      /// <summary>
      /// One prepared label: centerX and centerY hold its position in pixels, offsetX and offsetY
      /// hold the anchor point inside the text bounds, and rotation is in degrees.
      /// </summary>
      protected class LabelPoint
      {
         public string labelStr;
         public float centerX;
         public float centerY;
         public float offsetX;
         public float offsetY;
         public float rotation;

         public LabelPoint(string labelStr, float centerX, float centerY, float offsetX, float offsetY, float rotation)
         {
            this.labelStr = labelStr;
            this.centerX = centerX;
            this.centerY = centerY;
            this.offsetX = offsetX;
            this.offsetY = offsetY;
            this.rotation = rotation;
         }

         public void Dispose()
         {
         }
      }

      protected Rect GetLabelDimensions(double value, out string textToDisplay)
      {
         // The text is formatted with the view's decimal and grouping settings and measured with
         // fillPaint, so the anchor can be placed relative to the real text bounds.
         textToDisplay = Util.FormatNumber(value, decimalDigits, enableDigitGrouping, DataType.Integer);
         Rect size = new Rect();

         fillPaint.GetTextBounds(textToDisplay, 0, textToDisplay.Length, size);

         return size;
      }

      protected void BuildLabels()
      {
         if (!LabelViewIsDirty)
            return;

         LabelPointList = new List<LabelPoint>();

         double range = maxValue - minValue;
         float labelCenterX = Util.ConvertToScreenSize(width) / 2.0f;
         float labelCenterY = Util.ConvertToScreenSize(height) / 2.0f;

         // The radius is a percent of half the width plus the offset. With a screen width of 200,
         // Radius 90 and an offset that converts to 5 pixels, labels sit 95 pixels from the
         // centre.
         float radiusInPixels = (labelRadius / 100.0f) * (Util.ConvertToScreenSize(width) / 2.0f) + Util.ConvertToScreenSize(labelOffset);

         for (int i = 0; i < numLabels; i++)
         {
            // i divided by numLabels minus 1 runs from 0 for the first label to 1 for the last.
            double labelPercent = i / (((double)numLabels - 1));
            float alpha = (float)labelPercent;
            // Reversing flips only the angle; the value still comes from labelPercent, so the
            // minimum moves to the arc end.
            if (reverseScaleDirection)
               alpha = (1.0f - alpha);
            float labelAngle = startAngleRadians + (alpha * sweepAngleRadians);
            // Subtracts one full turn past 2π, so angles up to 4π reach the orientation checks
            // below 2π.
            if (labelAngle > (float)(2.0 * Math.PI))
               labelAngle -= (float)(2.0 * Math.PI);

            double number = minValue + (labelPercent * range);

            string textToDisplay;
            Rect size = GetLabelDimensions(number, out textToDisplay);

            float labelX = 0;
            float labelY = 0;
            float centerX = 0;
            float centerY = 0;
            float rotation = 0.0f;

            labelX = labelCenterX + ((float)(Math.Cos(labelAngle) * radiusInPixels));
            labelY = labelCenterY + ((float)(Math.Sin(labelAngle) * radiusInPixels));

            switch (labelOrientation)
            {
               case CircularGaugeLabelOrientation.Radial:
                  // Labels on the left half turn a further half turn so their text is not upside
                  // down. They are anchored at their right edge so they still read outward from
                  // the arc.
                  if (labelAngle >= (float)(Math.PI / 2.0) && labelAngle < (float)(3.0 * Math.PI / 2.0))
                  {
                     rotation = labelAngle + (float)Math.PI;
                     centerX = size.Width();
                  }
                  else
                  {
                     centerX = 0.0f;
                     rotation = labelAngle;
                  }
                  centerY = size.Height() / 2.0f;
                  break;
               case CircularGaugeLabelOrientation.Tangent:
                  centerX = size.Width() / 2.0f;
                  centerY = size.Height() / 2.0f;
                  // Tangent labels turn a further quarter turn so they run along the arc.
                  rotation = labelAngle + (float)(Math.PI / 2.0);
                  break;
               case CircularGaugeLabelOrientation.Horizontal:
               default:
                  centerX = size.Width() / 2.0f;
                  centerY = size.Height() / 2.0f;
                  break;
            }

            // Rotation is converted to degrees here because Canvas.Rotate takes degrees.
            LabelPointList.Add(new LabelPoint(textToDisplay, labelX, labelY, centerX, centerY, rotation * 180.0f / (float)Math.PI));
         }
      }

      protected void DrawLabels(Canvas context)
      {
         for (int i = 0; i < LabelPointList.Count; i++)
            DrawLabelPath(context, LabelPointList[i]);
      }

      protected void DrawLabelPath(Canvas context, LabelPoint labelPoint)
      {
         if (fillPaint != null)
         {
            context.Save();

            // Moves to the label position and rotates about it, then shifts by the anchor so that
            // the anchor point lands on the arc.
            context.Translate(labelPoint.centerX, labelPoint.centerY);
            context.Rotate(labelPoint.rotation);
            // The negative X moves the text left by its anchor. The positive Y moves the baseline
            // down, since DrawText places text above its baseline.
            context.Translate(-labelPoint.offsetX, labelPoint.offsetY);

            context.DrawText(labelPoint.labelStr, 0, 0, fillPaint);

            context.Restore();
         }
      }

      public override void Dispose()
      {
         // Entries are disposed only on the first call; base disposal runs in every case.
         if (!_disposed)
            for (int i = LabelPointList.Count - 1; i >= 0; i--)
               LabelPointList[i].Dispose();
         base.Dispose();
      }
   }
}
