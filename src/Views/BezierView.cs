/*
 * Draws one cubic Bézier curve from a Points array: UpdateMember stores the coordinates relative
 * to the origin and marks the path dirty, and CreatePath rebuilds an Android path from them.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using HMI.Core;
using HMI.Utils;

namespace HMI.Views
{
	class BezierView : PaintedPathView
	{
		protected float[] coords;

		#region Constructors
		public BezierView(CoreStruct coreStruct, DisplayObjectView theParentView = null) : base(coreStruct, theParentView)
		{
		}
		#endregion

		#region Dispose
		public override void Dispose()
		{
			// The Android path wraps a native object, so it is disposed and cleared before the
			// base releases its own resources.
			if (path != null)
			{
				path.Dispose();
				path = null;
			}
			base.Dispose();
		}
		#endregion

		#region Core Update
		public override void UpdateMember(CoreObject member)
		{
			base.UpdateMember(member);
			try
			{
				// Update the member objects
				string memberName = member.Name;

				switch (memberName)
				{
					case "Points":
						coords = (member as CoreArray).GetValuesAsFloatArray();
						UpdateLayoutWithPointCoordinates(coords);
						// The layout is updated from the raw coordinates first; only then are they
						// shifted relative to the origin for drawing.
						coords = GetCoordinatesBasedOnOrigin(coords);
						PathIsDirty = true;
						break;
				}
			}
			catch (Exception ex)
			{
				Trace.Debug("Error in UpdateMember() for BezierView");
			}
		}
		#endregion

		#region Path Creation
		protected override void CreatePath()
		{
			// Cleared first, so that a null or wrongly sized coordinate array leaves no path.
			path = null;

			try
			{
				if (coords != null)
				{
					// Exactly eight floats are needed: the start x,y, two control points and the
					// end point; any other count returns with path still null.
					if (coords.Length != 8)
					{
						return;
					}

					path = new Path();
					var nativeCoords = GetNativeCoordinates(coords);
					path.MoveTo(nativeCoords[0], nativeCoords[1]);
					path.CubicTo(nativeCoords[2], nativeCoords[3], nativeCoords[4], nativeCoords[5], nativeCoords[6], nativeCoords[7]);
				}
			}
			catch (Exception ex)
			{
				Trace.Debug("Exception in BezierView.CreatePath(): " + ex.Message + "\n" + ex.StackTrace);
			}
		}
		#endregion
	}
}
