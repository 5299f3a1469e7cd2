using Android.Graphics;

using HMI.Core;
using HMI.Utils;

namespace HMI.Views
{
    /// <summary>
    /// print a pie
    /// </summary>
    class PieView : ArcView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TabletHMI.PieView"/> class.
        /// </summary>
        /// <param name="coreStruct">Core struct.</param>
        /// <param name="theParentView">The parent view.</param>
        public PieView(CoreStruct coreStruct, DisplayObjectView theParentView = null):
            base(coreStruct, theParentView)
        {
        }


        /// <summary>
        /// No path is needed, the pie is drawn directly.
        /// </summary>
        protected override void CreatePath()
        {
        }


        /// <summary>
        /// Draws itself
        /// </summary>
        /// <param name="canvas">Canvas.</param>
        public override void Draw(Canvas canvas)
        {
            // Adjust if there is a fill color
            //
            if (fillPaint != null)
            {
                // useCenter is true, so each arc closes through the center and forms a wedge. Fill
                // is drawn before stroke, so the outline sits on top.
                canvas.DrawArc(drawRect, startAngle, sweepAngle, true, fillPaint);
            }


            // Adjust if there is a stroke color
            //
            if (strokePaint != null)
            {
                canvas.DrawArc(drawRect, startAngle, sweepAngle, true, strokePaint);
            }
        }
    }
}
