/*
 * Draws an ellipse filling the object's local drawRect, rebuilding the clockwise oval path on
 * every CreatePath call.
 */
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using HMI.Core;
using HMI.Utils;

namespace HMI.Views
{
	class EllipseView : PaintedPathView
	{
		public EllipseView(CoreStruct coreStruct, DisplayObjectView theParentView = null) : base(coreStruct, theParentView)
		{
		}

		protected override void CreatePath()
		{
			path = new Path();
			path.AddOval(drawRect, Path.Direction.Cw);
		}
	}
}
