/*
 * Builds a gauge shell outline that is either a full ellipse filling the view or a thick open arc
 * whose gap is closed by a short edge or an inner arc. UpdateMember recomputes the start angle
 * through Util.CalculateStartAngleFromSweepAndRotation whenever the rotation or the sweep changes,
 * because the start angle depends on both. The other members only set their field and PathIsDirty.
 * CreatePath turns the fields into a path, and Draw fills and then strokes it.
 */
using System;
using Android.Graphics;
using HMI.Core;
using HMI.Utils;

namespace HMI.Views
{
    class ShellView : PaintedPathView
    {
        protected float startAngle = 0;
        protected float sweepAngle = 0;
        protected float rotationAngle = 0;
        protected float innerRadiusPercent = 0;
        protected float borderWidth = 0;
        protected float cornerRadius = 0;

        /// <summary>
        /// Starts as a full circle. The "MeterShape" member sets this to true only when the parsed
        /// shape is CircularGaugeShape.Circle.
        /// </summary>
        protected bool isFullCircle = true;

        public ShellView(CoreStruct coreStruct, DisplayObjectView theParentView = null)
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
                    case "RotationAngle":
                        rotationAngle = ((CoreValue)member).ValueAsFloat();
                        // Whichever of rotation or sweep arrives first is combined with the
                        // other's current value, which starts at 0. The start angle is corrected
                        // when the second value arrives.
                        startAngle = (float)Util.CalculateStartAngleFromSweepAndRotation(rotationAngle, sweepAngle);
                        PathIsDirty = true;
                        break;
                    case "SweepAngle":
                        sweepAngle = ((CoreValue)member).ValueAsFloat();
                        startAngle = (float)Util.CalculateStartAngleFromSweepAndRotation(rotationAngle, sweepAngle);
                        PathIsDirty = true;
                        break;
                    case "InnerRadius":
                        innerRadiusPercent = ((CoreValue)member).ValueAsFloat();
                        PathIsDirty = true;
                        break;
                    case "BorderWidth":
                        borderWidth = ((CoreValue)member).ValueAsFloat();
                        PathIsDirty = true;
                        break;
                    case "CornerRadius":
                        cornerRadius = ((CoreValue)member).ValueAsFloat();
                        PathIsDirty = true;
                        break;
                    case "MeterShape":
                        // Any shape other than Circle selects the open-arc branch in CreatePath.
                        isFullCircle = Utils.Enums.ParseCircularGaugeShape(((CoreValue)member).ValueAsString()) == CircularGaugeShape.Circle;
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
            // If we don't have a size, we can't draw the path.
            if (width <= 0 || height <= 0 || sweepAngle == 0)
            {
                // The path field is not cleared here, so a path built earlier stays in place and
                // Draw still paints it.
                return;
            }

            path = new Path();

            if (isFullCircle)
            {
                // The oval spans the whole view, from the origin to the screen-converted width and
                // height.
                path.AddOval(new RectF(0, 0, Util.ConvertToScreenSize(width), Util.ConvertToScreenSize(height)), Path.Direction.Cw);
            }
            else
            {
                float centerX = Util.ConvertToScreenSize(width) / 2;
                float centerY = Util.ConvertToScreenSize(height) / 2;
                // Only the width sets the radius for the margins and the inner arc. The height
                // affects only the centre and the bounds rectangles.
                float radiusX = Util.ConvertToScreenSize(width) / 2;
                float innerRadiusPercent = this.innerRadiusPercent / 100.0f;
                float innerRadius = innerRadiusPercent * radiusX;
                // This is the angle, in degrees, over which the outer arc is extended at each end.
                // For a radius of 100 and a border of 10, asin(0.1) gives about 5.74 degrees.
                float endAngleMargin = (float)Math.Asin(borderWidth / radiusX) * 180.0f / (float)Math.PI;
                // This is the matching margin on the inner arc, whose radius is innerRadius +
                // borderWidth. For an inner radius of 40 and a border of 10, asin(10 / 50) gives
                // about 11.54 degrees.
                float startAngleMargin = (float)Math.Asin(borderWidth / (innerRadius + borderWidth)) * 180.0f / (float)Math.PI;
                // This is the size of the gap. A sweep of 270 gives 90, and a sweep of 360 gives
                // 0.
                float separationAngle = (360.0f - sweepAngle) % 360;
                // This is the distance from the centre at which the gap's two border edges meet.
                // For a 90-degree gap and a border of 10, it is 10 / sin(45) ≈ 14.14. For a
                // 0-degree gap the sine is 0, the length becomes infinite, and the check below
                // falls back to the oval.
                float lineLength = (float)(borderWidth / Math.Sin(Util.DegreesToRadians(separationAngle / 2.0f)));
                // If the border, the meeting point of the edges or the inner arc would reach past
                // the radius, the open shape cannot fit, so the full oval is used.
                if (borderWidth > radiusX || lineLength > radiusX || innerRadius + borderWidth > radiusX)
                {
                    // The oval stands in for this build only; a later valid size builds the arc
                    // again.
                    path.AddOval(new RectF(0, 0, Util.ConvertToScreenSize(width), Util.ConvertToScreenSize(height)), Path.Direction.Cw);
                }
                else
                {
                    isFullCircle = false;
                    var pathBounds = new RectF(0, 0, Util.ConvertToScreenSize(width), Util.ConvertToScreenSize(height));
                    // This direction points at the middle of the gap. With a start angle of 135
                    // and a sweep of 270, the gap is 90 and the direction is 135 - 45 = 90
                    // degrees, which points straight down because screen Y grows downward.
                    float endAngleRadians = Util.DegreesToRadians(startAngle - (360.0f - sweepAngle) % 360 / 2.0f);

                    // With the earlier numbers, the outer arc runs from 129.26 through 281.48
                    // degrees, so it extends past each end of the sweep by the margin.
                    path.ArcTo(pathBounds, startAngle - endAngleMargin, sweepAngle + endAngleMargin * 2, false);
                    // This condition holds only when innerRadius is negative. In that case the
                    // path goes to a point at borderWidth from the centre along the gap's middle
                    // direction.
                    if (borderWidth > innerRadius + borderWidth)
                    {
                        path.LineTo(centerX + ((float)Math.Cos(endAngleRadians) * borderWidth), centerY + ((float)Math.Sin(endAngleRadians) * borderWidth));
                    }
                    else if (lineLength > innerRadius + borderWidth)
                    {
                        // When the border edges meet beyond the inner arc's radius, the gap is
                        // closed at that single meeting point instead of by an inner arc.
                        path.LineTo(centerX + (float)(Math.Cos(endAngleRadians) * lineLength), centerY + (float)(Math.Sin(endAngleRadians) * lineLength));
                    }
                    else
                    {
                        var innerBounds = new RectF(centerX - innerRadius - borderWidth, centerY - innerRadius - borderWidth, centerX + innerRadius + borderWidth, centerY + innerRadius + borderWidth);
                        // The inner arc starts just past the end of the sweep and runs across the
                        // gap, pulled in by the margin at each end. With start 135, sweep 270 and
                        // a margin of 11.54, it runs from 416.54 for 66.92 degrees, which is
                        // centred on 90 degrees.
                        path.ArcTo(innerBounds, startAngle + sweepAngle + startAngleMargin, (360.0f - sweepAngle) - (startAngleMargin * 2), false);
                    }
                    // Close joins the last point back to the start of the outer arc.
                    path.Close();
                }
            }
        }

        public override void Draw(Canvas canvas)
        {
            // No path exists until CreatePath has run with a positive size and a non-zero sweep.
            if (path == null)
            {
                return;
            }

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
