/*
 * A painted-path view whose path is a single arc, shaped by the StartAngle and SweepAngle members
 * passed in through UpdateMember.
 */
using System;
using Android.Graphics;
using Android.Graphics.Drawables.Shapes;
using HMI.Core;
using HMI.Utils;

namespace HMI.Views
{
	class ArcView : PaintedPathView
	{
		protected float startAngle;
		protected float sweepAngle;

		public ArcView (CoreStruct coreStruct, DisplayObjectView theParentView = null) : base(coreStruct, theParentView)
		{
		}

		public override void UpdateMember(CoreObject member)
		{
			base.UpdateMember (member);

			try
			{
				switch (member.Name)
				{
				case "StartAngle":
					startAngle = ((CoreValue)member).ValueAsFloat();
					// Each angle change sets PathIsDirty. A member that is not a CoreValue fails
					// the cast and is only logged.
					PathIsDirty = true;
					break;
				case "SweepAngle":
					sweepAngle = ((CoreValue)member).ValueAsFloat();
					PathIsDirty = true;
					break;
				}
			}
			catch (Exception)
			{
				Trace.Debug("Error in UpdateMember() for ArcView");
			}
		}

		protected override void CreatePath ()
		{
			path = new Path ();

			RectF arcRect = new RectF(
				0, 
				0,
				Util.ConvertToScreenSize (width),
				Util.ConvertToScreenSize (height));

			// Android takes the angles in degrees, measured clockwise from the rectangle's 3
			// o'clock point, on the oval inscribed in the scaled width-by-height box.
			path.AddArc (arcRect, startAngle, sweepAngle);
		}
	}
}
