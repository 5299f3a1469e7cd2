using System;
using System.Linq;
using Android.Graphics;
using HMI.Core;
using HMI.Utils;

namespace HMI.Views
{
    /// <summary>
    /// print a polyline
    /// </summary>
    class PolyLineView : PaintedPathView
    {
        /// <summary>
        /// Coordinates table of the vertices.
        /// </summary>
		protected float[] coords;

        /// <summary>
        /// Initializes a new instance of the <see cref="TabletHMI.PolyLineView"/> class.
        /// </summary>
        /// <param name="coreStruct">Core struct.</param>
        /// <param name="theParentView">The parent view.</param>
        public PolyLineView(CoreStruct coreStruct, DisplayObjectView theParentView = null) : 
            base(coreStruct, theParentView)
        {

        }


        public override void Dispose()
        {

            // The path is released here because CreatePath replaces it with a new one on each
            // rebuild.
            if (path != null)
            {
                path.Dispose();
                path = null;
            }
            base.Dispose();
        }


        // value might be modified because of source variable change
        /// <summary>
        /// Updates the context when necessary
        /// </summary>
        /// <param name="member">Member.</param>
        public override void UpdateMember(CoreObject member)
        {
            base.UpdateMember(member);

            try
            {
                switch (member.Name)
                {
                    case "Points":
                        // Order matters: the layout is computed from the raw points first, and
                        // only then are the points made relative to the new origin.
                        CoreArray cas = (CoreArray)member;

                        // Put table as float[]
                        coords = cas.GetValuesAsFloatArray();

                        // Resize and center the rect bounds
                        UpdateLayoutWithPointCoordinates(coords);

                        // Localize coordinates
                        coords = GetCoordinatesBasedOnOrigin(coords);

                        PathIsDirty = true;
                        break;
                    default:
                        break;

                }
            }
            catch (Exception e)
            {
                Trace.Debug("Error in UpdateMember() for PolyLineView");
            }
        }


        /// <summary>
        /// (Re)create a path from coordinates table
        /// </summary>
        protected override void CreatePath()
        {
            try
            {
                if (coords != null)
                {
                    Trace.Info("2:coords=" + coords);

                    path = new Path();

                    // The converted copy is used only for this path, while coords stays as stored.
                    float[] c = GetNativeCoordinates(coords);

                    // At least two points (four values) and an even count are needed, otherwise
                    // the path stays empty. For example, [0,0,10,0,10,10] gives MoveTo(0,0),
                    // LineTo(10,0), LineTo(10,10).
                    if (c.Length >= 4)
                    {
						if (c.Length % 2 == 0)
						{
	                        // The two first values specify the starting point
	                        path.MoveTo(c[0], c[1]);
	
	                        for (int i = 2; i < c.Length; i += 2)
	                        {
	                            // The following values specify each other points
	                            path.LineTo(c[i], c[i + 1]);
	                        }
						}
                    }
                }
            }
            catch (Exception e)
            {
                Trace.Debug("Exception in PolyLineView.CreatePath(): " + e.Message + "\n" + e.StackTrace);
            }
        }

    }
}
