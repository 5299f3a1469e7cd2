/*
 * Builds and paints a ring-shaped sector: a closed path made of an outer elliptical arc and an
 * inner arc traced back the other way. UpdateMember stores four geometry values from core members
 * and sets PathIsDirty. CreatePath turns those values into the path, and Draw fills and then
 * strokes it. Radii are percentages of half the view's screen-converted width and height, so on a
 * non-square view the ring is elliptical.
 */
using System;
using System.Diagnostics;
using Android.Graphics;
using HMI.Core;
using HMI.Utils;

namespace HMI.Views
{
    class SectorView : PaintedPathView
    {
        protected float startAngle = 0;
        protected float sweepAngle = 0;
        protected float innerRadiusPercent = 0;
        protected float thresholdThicknessPercent = 0;

        public SectorView(CoreStruct coreStruct, DisplayObjectView theParentView = null)
            : base(coreStruct, theParentView)
        {

        }

        public override void UpdateMember(CoreObject member)
        {
            // The base class handles the shared members first; the switch below only adds the four
            // sector-specific values.
            base.UpdateMember(member);
            try
            {
                switch (member.Name)
                {
                    case "StartAngle":
                        // If a member with one of these names is not a CoreValue, the cast throws
                        // and the catch below leaves the field unchanged.
                        startAngle = ((CoreValue)member).ValueAsFloat();
                        PathIsDirty = true;
                        break;
                    case "SweepAngle":
                        sweepAngle = ((CoreValue)member).ValueAsFloat();
                        PathIsDirty = true;
                        break;
                    // The "InnerRadius" member is stored as a percentage, and CreatePath reads it
                    // that way.
                    case "InnerRadius":
                        innerRadiusPercent = ((CoreValue)member).ValueAsFloat();
                        PathIsDirty = true;
                        break;
                    case "ThresholdThicknessPercent":
                        thresholdThicknessPercent = ((CoreValue)member).ValueAsFloat();
                        PathIsDirty = true;
                        break;
                }
            }
            catch (Exception)
            {
                Utils.Trace.Debug("Error in UpdateMember() for ArcView");
            }
        }

        protected override void CreatePath()
        {
            // With no sweep there is nothing to draw, so any path built earlier is dropped.
            if (sweepAngle == 0.0)
            {
                path = null;
                return;
            }

            // Each rebuild starts a fresh path, so nothing from an earlier geometry is carried
            // over.
            path = new Path();
            float centerX = Utils.Util.ConvertToScreenSize(this.width) / 2;
            float centerY = Utils.Util.ConvertToScreenSize(this.height) / 2;
            // The outer radius is the inner percentage plus the thickness percentage. For example,
            // with a screen width of 200, InnerRadius 60 and thickness 20, the outer X radius is
            // 0.8 * 200 / 2 = 80.
            float outerRadiusX = (innerRadiusPercent + thresholdThicknessPercent) / 100f * Utils.Util.ConvertToScreenSize(this.width) / 2;
            float outerRadiusY = (innerRadiusPercent + thresholdThicknessPercent) / 100f * Utils.Util.ConvertToScreenSize(this.height) / 2;
            RectF outerBounds = new RectF(centerX - outerRadiusX, centerY - outerRadiusY, centerX + outerRadiusX, centerY + outerRadiusY);

            // Draw the outside of the arc.
            path.ArcTo(outerBounds, startAngle, sweepAngle, false);

            // Calculate the bounds of the inner arc.
            float innerRadiusX = innerRadiusPercent / 100f * Utils.Util.ConvertToScreenSize(this.width) / 2;
            float innerRadiusY = innerRadiusPercent / 100f * Utils.Util.ConvertToScreenSize(this.height) / 2;
            // The inner arc keeps the same centre as the outer arc, so the band between the two
            // ellipses has the thickness percentage on each axis.
            var innerBounds = new RectF(centerX - innerRadiusX, centerY - innerRadiusY, centerX + innerRadiusX, centerY + innerRadiusY);

            // Draw the inside of the arc from the endAngle to the startAngle.
            path.ArcTo(innerBounds, startAngle + sweepAngle, -sweepAngle, false);

            // The second ArcTo joins the outer arc's end to the inner arc's start with a straight
            // edge. Close adds the matching edge from the inner arc's end back to the outer arc's
            // start.
            path.Close();
        }

        public override void Draw(Canvas canvas)
        {
            // The path is null when the sweep is zero, so nothing is painted.
            if (path == null)
            {
                return;
            }

            // The fill is painted before the stroke, so the outline lies on top of it.
            if (fillPaint != null)
            {
                canvas.DrawPath(path, fillPaint);
            }

            if (strokePaint != null)
            {
                canvas.DrawPath(path, strokePaint);
            }
        }
    }
}
