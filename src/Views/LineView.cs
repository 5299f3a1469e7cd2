/*
 * Draws a straight segment between the first two points of a "Points" array, kept in coordinates
 * relative to the view's own origin.
 */
using System;
using Android.Graphics;
using Android.Views;
using HMI.Core;
using HMI.Utils;

namespace HMI.Views
{
	internal class LineView : PaintedPathView
	{
		protected float[] coords;

		public LineView(CoreStruct coreStruct, DisplayObjectView theParentView = null)
			: base(coreStruct, theParentView)
		{
		}

		protected override void Initialize()
		{
			base.Initialize();
			RectIsDirty = true;
		}

		public override void UpdateMember(CoreObject member)
		{
			base.UpdateMember(member);
			try
			{
				switch (member.Name)
				{
					case "Points":
						CoreArray cp;
						cp = (CoreArray)member;
						// The global coordinates go to the layout update first; only afterwards
						// are they converted to the local ones that CreatePath uses.
						coords = cp.GetValuesAsFloatArray();
						UpdateLayoutWithPointCoordinates(coords);

						// Convert coordinates to be based on local origin instead of global origin
						coords = GetCoordinatesBasedOnOrigin(coords);

						break;
				}
			}
			catch (Exception)
			{
				Trace.Debug("Error in UpdateMember() for LineView");
			}
		}

		protected override void CreatePath()
		{
			path = new Path();
			
			float[] coordinates = GetNativeCoordinates(coords);

			// Only the first two points are used; any further coordinates in the array are
			// ignored.
			path.MoveTo(coordinates[0], coordinates[1]);
			path.LineTo(coordinates[2], coordinates[3]);
		}
	}
}
