/*
 * Loads a bitmap named by a core "Source" member and draws it mirrored, rotated and scaled through
 * one Matrix, with an optional border. The path comes from the theme lookup first, with the
 * project images folder as fallback, and the bitmap's pixel size is then written back into the
 * LayoutParams struct. Rotation, flip and fit changes only mark the view for redraw, and
 * TransformAndDrawImage rebuilds the matrix from them on each draw.
 */
using System;
using System.Xml.Schema;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using HMI.Core;
using HMI.DataHandling;
using HMI.Utils;

namespace HMI.Views
{
    class ImageView : PaintedObjectView
	{
		Bitmap bitmap;
		bool scaleToFit;
		int rotate = 0; // rotation in clockwise degrees applied to the bitmap. 0 | 90 | 180 | 270
		string flipStr;
		protected string themeName;
		protected string partType;

		public ImageView(CoreStruct coreStruct, DisplayObjectView theParentView = null)
			: base(coreStruct, theParentView)
		{
		}

		protected override void Initialize()
		{
			base.Initialize();
			scaleToFit = false;
			Util.GetThemeInfo(coreStruct, out themeName, out partType);
		}

		public override void UpdateMember(CoreObject member)
		{
			base.UpdateMember(member);
			try
			{
                switch (member.Name) {
                    case "Source":
				        // The paint is allocated here because TransformAndDrawImage draws nothing
				        // while fillPaint is null.
				        AllocateFillPaint();
					    String val = ((CoreValue)member).ValueAsString(false);

					    String filePath = Util.FindImagePathForTheme(val, themeName, partType);
					    if (filePath == null) {
						    filePath = Global.Project.GetProjectPath() + "/images/" + val;
					    }
                        if (filePath != null)
                        {
                            bitmap = Util.GetCachedBitmap(filePath, width, height);
                            setLayoutScaling();
                        }
                        NeedsRedraw = true;
                        break;

					case "ScaleToFit":
						scaleToFit = ((CoreValue)member).ValueAsBool();
						setLayoutScaling();
						NeedsRedraw = true;
						break;

					case "ImageRotation":
						// The float is truncated to int; only 90, 180 and 270 change the drawing,
						// and any other value draws unrotated.
						rotate = (int)((CoreValue)member).ValueAsFloat();
						NeedsRedraw = true;
						break;

					case "Flip":
						flipStr = ((CoreValue)member).ValueAsString(false);
						NeedsRedraw = true;
						break;
				}
			}
			catch (Exception e)
			{
				Trace.Debug("Error in UpdateMember() for ImageView" + e.Message);
			}
		}

		public override void Draw(Canvas canvas)
		{
			if (!isVisible)
			{
				return;
			}

			if (bitmap != null)
			{
				//scale, rotate and flip the image as specified
				TransformAndDrawImage(canvas);

				//stroke (border) around image?
				if (strokePaint != null)
				{
					canvas.DrawRect(drawRect, strokePaint);
				}
			}
		}

		private void TransformAndDrawImage(Canvas canvas)
		{
			if (fillPaint == null)
			{
				return;
			}
			Matrix m = new Matrix();

			// flip flag will need to be 'toggled' if the bitmap is rotated 180
			bool flip = false;
			bool flop = false;
			switch (flipStr)
			{
				case "None":
					flip = false;
					flop = false;
					break;
				case "Horizontal":
					flip = true;
					flop = false;
					break;
				case "Vertical":
					flip = false;
					flop = true;
					break;
				case "Both":
					flip = true;
					flop = true;
					break;
			}

			// A 180° rotation equals mirroring on both axes, so it is applied by toggling both
			// flags; e.g. "Horizontal" plus 180 leaves only the vertical mirror.
			if (rotate == 180)
			{
				flip = !flip;
				flop = !flop;
			}

			if (flop)
			{
				// Scaling y by -1 maps rows 0..Height to -Height..0, and the translate shifts them
				// back into positive space.
				m.PostScale(1f, -1f);
				m.PostTranslate(0f, bitmap.Height);
			}

			if (flip)
			{
				m.PostScale(-1f, 1f);
				m.PostTranslate(bitmap.Width, 0f);
			}

			// Quarter turns swap the axes: 90° maps (x, y) to (-y, x) and 270° maps it to (y, -x),
			// so each is followed by a translate of the bitmap height or width that brings the
			// image back to non-negative coordinates.
			bool rotated = false;
			if (rotate == 270)
			{
				m.PostRotate(270);
				m.PostTranslate(0f, bitmap.Width);
				rotated = true;
			}
			else if (rotate == 90)
			{
				m.PostRotate(90);
				m.PostTranslate(bitmap.Height, 0f);
				rotated = true;
			}

			float scaleX, scaleY;
			// The base factor converts one unit to screen size; with scaleToFit each axis is also
			// stretched to the view, comparing width with the bitmap height when rotated because
			// the axes have swapped.
			scaleY = scaleX = Util.ConvertToScreenSize(1f);

			if (scaleToFit)
			{
				scaleX *= width / (rotated ? bitmap.Height : bitmap.Width);
				scaleY *= height / (rotated ? bitmap.Width : bitmap.Height);
			}

			m.PostScale(scaleX, scaleY);
			canvas.DrawBitmap(bitmap, m, fillPaint);
		}

		private void setLayoutScaling()
		{
			if (bitmap == null)
			{
				return;
			}
			// Writes the bitmap's pixel size into LayoutParams Width and Height inside one
			// transaction, and does nothing if the view has no LayoutParams member.
			CoreObject cm = coreStruct.GetMember("LayoutParams");
			if (bitmap != null && cm != null)
			{
				CoreStruct cs = (CoreStruct)cm;
				cs.BeginTransaction();
				cs.SetMemberStringValue("Width", bitmap.Width.ToString());
				cs.SetMemberStringValue("Height", bitmap.Height.ToString());
				cs.EndTransaction();
			}
		}
	}
}
