using System;
using Android.Graphics;
using HMI.Core;
using HMI.Utils;

namespace HMI.Views
{
    /// <summary>
    /// print a polygon  - The only different with a polyline is that its first
    /// and last vertex are connected.
    /// </summary>
    class PolygonView : PolyLineView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TabletHMI.PolygonView"/> class.
        /// </summary>
        /// <param name="coreStruct">Core struct.</param>
        /// <param name="theParentView">The parent view.</param>
        public PolygonView(CoreStruct coreStruct, DisplayObjectView theParentView = null):
            base(coreStruct, theParentView)
        {
        }


        /// <summary>
        /// Create the polyline path and close it.
        /// </summary>
		protected override void CreatePath()
        {
            base.CreatePath();


            try
            {
                // Close joins the last vertex back to the first. If the base leaves no path, the
                // error is only logged.
                path.Close();
            }
            catch (Exception e)
            {
                Trace.Debug("Exception in PolygonView.CreatePath()");
            }
        }
    }
}
