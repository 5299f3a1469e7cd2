/*
 * Draws a rectangle with a triangular pointer on one side, with sharp or rounded corners.
 * UpdateMember stores the side, the pointer's length along the edge and its outward depth, and
 * marks the path dirty; PostUpdate caps the corner radius, and CreatePath converts project sizes
 * to screen units and picks a builder. Both builders inset the pointer side by a fixed padding.
 * They trace the outline from the top-left down the left edge, along the bottom, up the right and
 * back across the top, inserting the pointer's three points into the edge it faces.
 */
using System.Drawing;
using Android.Graphics;
using HMI.Core;
using Path = Android.Graphics.Path;
using HMI.Utils;

namespace HMI.Views
{
	class CalloutView : RectangleView
	{
		/// <summary>
		/// calloutLength is the pointer's base width along the edge and calloutDepth how far its
		/// tip reaches outward; both are in project units and are converted in CreatePath.
		/// </summary>
		public Side pointsTo;
		public float calloutLength;
		public float calloutDepth;

		#region Constructors
		public CalloutView(Core.CoreStruct coreStruct, DisplayObjectView theParentView = null) : base(coreStruct, theParentView)
		{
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
					case "PointsTo":
						// Each of these values changes the outline, so each one marks the path for
						// rebuilding.
						pointsTo = Enums.ParseSide((member as CoreValue).ValueAsString(false));
						PathIsDirty = true;
						return;
					case "CalloutLength":
						calloutLength = (member as CoreValue).ValueAsFloat();
						PathIsDirty = true;
						return;
					case "CalloutDepth":
						calloutDepth = (member as CoreValue).ValueAsFloat();
						PathIsDirty = true;
						return;
				}
			}
			catch (System.Exception ex)
			{
				Trace.Debug("Error in UpdateMember() for CalloutView");
			}
		}
		#endregion

		#region Initialization

		protected override void PostInitialize()
		{
			base.PostInitialize();
		}

		public override void PostUpdate()
		{
			base.PostUpdate();
			// Caps the corner radius at half the smaller of the pointer's length and depth. Lengths
			// 30 and 10 cap it at 5; radius stays in project units, as CreatePath converts it.
			if (Util.ConvertToScreenSize(radius) > System.Math.Min(Util.ConvertToScreenSize(calloutLength), Util.ConvertToScreenSize(calloutDepth)) / 2.0)
				radius = (float)System.Math.Min(calloutLength, calloutDepth) / 2.0f;

		}
		#endregion

		#region Path Creation
		protected override void CreatePath()
		{
			// A radius of exactly 0 selects the sharp-cornered outline; all sizes are converted to
			// screen units here.
			if (radius == 0)
				path = CreateCalloutPath(drawRect, Util.ConvertToScreenSize(calloutLength), Util.ConvertToScreenSize(calloutDepth), pointsTo);
			else
				path = CreateRoundedCalloutPath(drawRect, Util.ConvertToScreenSize(radius), Util.ConvertToScreenSize(calloutLength), Util.ConvertToScreenSize(calloutDepth), pointsTo);
		}
		protected Path CreateCalloutPath(RectF rectF, float calloutLength, float calloutDepth, Side pointsTo)
		{
			// The pointer side is pulled in by the padding, leaving room for the tip inside rectF.
			// right and bottom are edges here and become sizes on the next line.
			var padding = Util.ConvertToScreenSize(20);
			var left = pointsTo == Side.Left ? rectF.Left + padding : rectF.Left;
			var top = pointsTo == Side.Top ? rectF.Top + padding : rectF.Top;
			var right = pointsTo == Side.Right ? rectF.Right - padding : rectF.Right;
			var bottom = pointsTo == Side.Bottom ? rectF.Bottom - padding : rectF.Bottom;

			RectangleF internalRect = new RectangleF(left, top, right - left, bottom - top);


			// The pointer's base is centred on the edge: a height of 100 and a length of 30 give
			// midTop 35, so the base spans 35–65 with the tip at 50; the tip lies inside rectF
			// only when the depth is at most the padding.
			var midTop = internalRect.Height / 2f - (calloutLength / 2f);
			var midLeft = internalRect.Width / 2f - (calloutLength / 2f);
			var halfCalloutLength = calloutLength / 2f;
			var theNewPath = new Path();
			theNewPath.MoveTo(internalRect.X, internalRect.Y); //Top Left 
			if (pointsTo == Side.Left)
			{
				theNewPath.LineTo(internalRect.X, internalRect.Y + midTop);
				// Left tip sits calloutDepth outside the left edge, halfway along the base.
				theNewPath.LineTo(internalRect.X - calloutDepth, internalRect.Y + midTop + halfCalloutLength);
				theNewPath.LineTo(internalRect.X, internalRect.Y + midTop + calloutLength);
			}
			theNewPath.LineTo(internalRect.X, internalRect.Y + internalRect.Height); // Bottom Left 
			if (pointsTo == Side.Bottom)
			{
				theNewPath.LineTo(internalRect.X + midLeft, internalRect.Y + internalRect.Height); //Start of Callout
				theNewPath.LineTo(internalRect.X + midLeft + halfCalloutLength, internalRect.Y + internalRect.Height + calloutDepth);
				theNewPath.LineTo(internalRect.X + midLeft + calloutLength, internalRect.Y + internalRect.Height);
			}
			theNewPath.LineTo(internalRect.X + internalRect.Width, internalRect.Y + internalRect.Height); // Bottom Right 
			if (pointsTo == Side.Right)
			{
				// The right edge is walked upward, so the pointer's points are listed bottom to
				// top, mirroring the left side.
				theNewPath.LineTo(internalRect.X + internalRect.Width, internalRect.Y + midTop + calloutLength);
				theNewPath.LineTo(internalRect.X + internalRect.Width + calloutDepth, internalRect.Y + midTop + halfCalloutLength);
				theNewPath.LineTo(internalRect.X + internalRect.Width, internalRect.Y + midTop);
			}
			theNewPath.LineTo(internalRect.X + internalRect.Width, internalRect.Y); //Top Right
			if (pointsTo == Side.Top)
			{
				// The top edge is walked right to left, so the pointer is entered from its right
				// end.
				theNewPath.LineTo(internalRect.X + midLeft + calloutLength, internalRect.Y);
				theNewPath.LineTo(internalRect.X + midLeft + halfCalloutLength, internalRect.Y - calloutDepth);
				theNewPath.LineTo(internalRect.X + midLeft, internalRect.Y);
			}
			theNewPath.LineTo(internalRect.X, internalRect.Y);
			theNewPath.Close();
			return theNewPath;
		}
		protected Path CreateRoundedCalloutPath(RectF rectF, float cornerRadius, float calloutLength, float calloutDepth, Side pointsTo)
		{
			var padding = Util.ConvertToScreenSize(20);
			var left = pointsTo == Side.Left ? rectF.Left + padding : rectF.Left;
			var top = pointsTo == Side.Top ? rectF.Top + padding : rectF.Top;
			var right = pointsTo == Side.Right ? rectF.Right - padding : rectF.Right;
			var bottom = pointsTo == Side.Bottom ? rectF.Bottom - padding : rectF.Bottom;

			RectangleF internalRect = new RectangleF(left, top, right - left, bottom - top);

			// The centring uses only the straight part between the corners, and cornerRadius is
			// added back below: a height of 100, radius 10 and length 30 give 25, so the base
			// again starts at 35.
			var midTop = (internalRect.Height - cornerRadius * 2f) / 2f - (calloutLength / 2f);
			var midLeft = (internalRect.Width - cornerRadius * 2f) / 2f - (calloutLength / 2f);
			var halfCalloutLength = calloutLength / 2f;
			var roundedDiameter = cornerRadius * 2;

			var theNewPath = new Path();

			theNewPath.MoveTo(internalRect.X, internalRect.Y + cornerRadius); //Top Left 
			if (pointsTo == Side.Left)
			{
				theNewPath.LineTo(internalRect.X, internalRect.Y + cornerRadius + midTop);
				theNewPath.LineTo(internalRect.X - calloutDepth, internalRect.Y + cornerRadius + midTop + halfCalloutLength);
				theNewPath.LineTo(internalRect.X, internalRect.Y + cornerRadius + midTop + calloutLength);
			}
			theNewPath.LineTo(internalRect.X, internalRect.Y + internalRect.Height - cornerRadius); // Bottom Left 
			// Android arc angles run clockwise on screen from the +X axis, so a -90 sweep turns
			// counter-clockwise: here it goes from the left (180) to the bottom (90) of the
			// bottom-left corner oval, following the outline's direction.
			theNewPath.ArcTo(new RectF(internalRect.X, internalRect.Y + internalRect.Height - roundedDiameter, internalRect.X + roundedDiameter, internalRect.Y + internalRect.Height), 180, -90);
			if (pointsTo == Side.Bottom)
			{
				theNewPath.LineTo(internalRect.X + cornerRadius + midLeft, internalRect.Y + internalRect.Height); //Start of Callout
				theNewPath.LineTo(internalRect.X + cornerRadius + midLeft + halfCalloutLength, internalRect.Y + internalRect.Height + calloutDepth);
				theNewPath.LineTo(internalRect.X + cornerRadius + midLeft + calloutLength, internalRect.Y + internalRect.Height);
			}
			theNewPath.LineTo(internalRect.X + internalRect.Width - cornerRadius, internalRect.Y + internalRect.Height); // Bottom Right 
			// The bottom-right corner arc goes from the bottom (90) to the right (0) of its oval.
			theNewPath.ArcTo(new RectF(internalRect.X + internalRect.Width - roundedDiameter, internalRect.Y + internalRect.Height - roundedDiameter, internalRect.X + internalRect.Width, internalRect.Y + internalRect.Height), 90, -90);
			if (pointsTo == Side.Right)
			{
				theNewPath.LineTo(internalRect.X + internalRect.Width, internalRect.Y + cornerRadius + midTop + calloutLength);
				theNewPath.LineTo(internalRect.X + internalRect.Width + calloutDepth, internalRect.Y + cornerRadius + midTop + halfCalloutLength);
				theNewPath.LineTo(internalRect.X + internalRect.Width, internalRect.Y + cornerRadius + midTop);
			}
			theNewPath.LineTo(internalRect.X + internalRect.Width, internalRect.Y + cornerRadius); //Top Right
			// The top-right corner arc goes from the right (0) to the top (-90) of its oval.
			theNewPath.ArcTo(new RectF(internalRect.X + internalRect.Width - roundedDiameter, internalRect.Y, internalRect.X + internalRect.Width, internalRect.Y + roundedDiameter), 0, -90);
			if (pointsTo == Side.Top)
			{
				theNewPath.LineTo(internalRect.X + cornerRadius + midLeft + calloutLength, internalRect.Y);
				theNewPath.LineTo(internalRect.X + cornerRadius + midLeft + halfCalloutLength, internalRect.Y - calloutDepth);
				theNewPath.LineTo(internalRect.X + cornerRadius + midLeft, internalRect.Y);
			}
			theNewPath.LineTo(internalRect.X + cornerRadius, internalRect.Y);
			// The top-left arc goes from the top (270) to the left (180), ending at the MoveTo
			// point (X, Y + cornerRadius), so the outline returns to where it began.
			theNewPath.ArcTo(new RectF(internalRect.X, internalRect.Y, internalRect.X + roundedDiameter, internalRect.Y + roundedDiameter), 270, -90);
			return theNewPath;
		}
		#endregion
	}
}
