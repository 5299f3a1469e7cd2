using System;
using System.Linq;
using Android.Graphics;
using HMI.Core;
using HMI.Utils;

namespace HMI.Views
{
    /// <summary>
    /// print a rectangle
    /// </summary>
    class RectangleView : PaintedPathView
    {
		/// <summary>
		/// corners radius. If 0, corners are straight angles, if equal to width/2 and height/2, corners are right circles
		/// </summary>
        public float radius;

        /// <summary>
        /// Initializes a new instance of the <see cref="TabletHMI.RectangleView"/> class.
        /// </summary>
        /// <param name="coreStruct">Core struct.</param>
        /// <param name="theParentView">The parent view.</param>
        public RectangleView(CoreStruct coreStruct, DisplayObjectView theParentView = null):
            base(coreStruct, theParentView)
        {
        }

        public override void UpdateMember(CoreObject member)
        {
            base.UpdateMember(member);

            try
            {
                switch (member.Name)
                {
                    case "Radius":
                        // A change of radius only marks the path for rebuilding. Clamping happens
                        // in UpdateRect.
                        radius = ((CoreValue)member).ValueAsFloat();
                        PathIsDirty = true;
                        break;
                    default:
                        break;

                }
            }
            catch (Exception e)
            {
                Trace.Debug("Error in UpdateMember() for RectangleView.");
            }
        }


        public override bool UpdateRect()
        {
            bool res = base.UpdateRect();
            // The radius is clamped after the bounds update, so it fits the new size.
            AdjustRadius();
            return res;
        }



        private void AdjustRadius()
        {
            if (radius < 0)
            {
                radius = 0;
            }

            // A negative radius becomes 0, and the radius is capped at half the shorter side. For
            // example, 40 x 100 with radius 30 becomes 20. With zero width or height, only the
            // negative check applies.
            if (width > 0 && height > 0)
            {
                if (radius > Math.Min(width, height) / 2)
                {
                    radius = Math.Min(width, height) / 2;
                }
            }
        }

        /// <summary>
        /// Calculate the shape 
        /// </summary>
        protected override void CreatePath()
        {
            path = new Path();

            // Compared after screen conversion, so a radius that converts to exactly zero draws
            // square corners.
            if (Util.ConvertToScreenSize(radius) == 0)
            {
                path.AddRect(drawRect, Path.Direction.Cw);
            }
            else
            {
                // The same radius is used on both axes, so the corners are circular.
                path.AddRoundRect(drawRect, Util.ConvertToScreenSize(radius), Util.ConvertToScreenSize(radius), Path.Direction.Cw);
            }
        }
    }
}
