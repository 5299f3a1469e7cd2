/*
 * Draws a nine-slice bitmap. Four insets split the image into a 3x3 grid; the corner cells keep
 * the inset size on screen, while the edge and centre cells stretch to fill the view. UpdateMember
 * records the insets and loads the bitmap, setting isSliceLayoutDirty each time. BeforeDraw
 * rebuilds the eighteen source and destination rectangles when that flag is set, and Draw paints
 * the nine pieces. The bitmap is looked up for the theme and part type read in Initialize, and the
 * project's images folder is used when that lookup gives null.
 */
using System;
using System.Diagnostics;
using Android.Graphics;
using HMI.Core;
using HMI.Utils;

namespace HMI.Views
{
    class SlicedImageView : PaintedObjectView
    {
        private Bitmap bitmap;
        /// <summary>
        /// Holds the insets in bitmap pixels, read at the LeftSlice, RightSlice, TopSlice and
        /// BottomSlice positions (0 to 3).
        /// </summary>
        private int[] slices;

        // This flag determines whether the slice rectangles need to be recalculated
        // to guarantee that the slices will fit into the image.
        private bool isSliceLayoutDirty = false;

        /// <summary>
        /// These are positions in the slices array, not pixel values.
        /// </summary>
        static int LeftSlice = 0;
        static int RightSlice = 1;
        static int TopSlice = 2;
        static int BottomSlice = 3;

        /// <summary>
        /// The destination rectangles are in screen pixels, and the source rectangles below are in
        /// bitmap pixels.
        /// </summary>
        private Rect topLeftDest;
        private Rect topCenterDest;
        private Rect topRightDest;
        private Rect bottomLeftDest;
        private Rect bottomCenterDest;
        private Rect bottomRightDest;
        private Rect centerLeftDest;
        private Rect centerCenterDest;
        private Rect centerRightDest;
        private Rect topLeftSrc;
        private Rect topCenterSrc;
        private Rect topRightSrc;
        private Rect bottomLeftSrc;
        private Rect bottomCenterSrc;
        private Rect bottomRightSrc;
        private Rect centerLeftSrc;
        private Rect centerCenterSrc;
        private Rect centerRightSrc;
		/// <summary>
		/// These are filled by Initialize and passed to Util.FindImagePathForTheme when the
		/// "Source" member arrives.
		/// </summary>
		protected string themeName, partType;

		public SlicedImageView(CoreStruct coreStruct, DisplayObjectView theParentView = null)
            : base(coreStruct, theParentView)
        {

        }

        protected override void Initialize()
        {
            base.Initialize();
			Util.GetThemeInfo(coreStruct, out themeName, out partType);
            // The flag starts set, so the first BeforeDraw after a bitmap is loaded builds the
            // rectangles.
            isSliceLayoutDirty = true;
        }

        public override void UpdateMember(CoreObject member)
        {
            base.UpdateMember(member);
            try
            {
                string member_name = member.Name;
                switch (member_name)
                {
                    // The destination rectangles depend on the view's width and drawRect, so a
                    // change of position or size forces a rebuild.
                    case "X":
                    case "Y":
                    case "Width":
                    case "Height":
                        isSliceLayoutDirty = true;
                        break;

                    case "Slices":
                        CoreArray arr = (CoreArray)member;
                        // The insets are stored as plain ints, and UpdateSliceLayout uses them for
                        // both the source and the destination geometry.
                        this.slices = arr.GetValuesAsIntArray();
                        isSliceLayoutDirty = true;
                        break;

                    case "Source":
                        // fillPaint is the paint passed to every DrawBitmap call in Draw.
                        AllocateFillPaint();
						string source = ((CoreValue)member).ValueAsString();
						// The theme-specific image is preferred. Otherwise the path is the project
						// path followed by "/images/" and the source name.
						var path = Util.FindImagePathForTheme(source, themeName, partType) ?? Utils.Global.Project.GetProjectPath() + "/images/" + source;

                        if(path != null)
                        {
							// The bitmap comes from Util.GetCachedBitmap, which is passed the path
							// and the view's width and height.
							bitmap = Util.GetCachedBitmap(path, width, height);
                        }
                        // A new bitmap can have different pixel dimensions, so the source
                        // rectangles must be rebuilt.
                        this.isSliceLayoutDirty = true;
                        break;
                }
            }
            catch (Exception)
            {
                Utils.Trace.Debug("Error in UpdateMember() for SlicedImageView");
            }
        }

        protected void UpdateSliceLayout()
        {
            // Without a bitmap the rectangles keep their earlier values, and Draw paints nothing.
            if(this.bitmap == null)
            {
                return;
            }

            // Setup source slices
            int topLeftSrcX = 0;
            // Source columns for a 30x30 bitmap with all insets set to 10 start at x = 0, 10 and
            // 20, with widths of 10, 10 and 10.
            int topCenterSrcX = slices[LeftSlice];
            int topRightSrcX = bitmap.Width - slices[RightSlice];

            int topLeftSrcY = 0;
            int topCenterSrcY = 0;
            int topRightSrcY = 0;

            int centerLeftSrcX = 0;
            int centerCenterSrcX = slices[LeftSlice];
            int centerRightSrcX = bitmap.Width - slices[RightSlice];

            int centerLeftSrcY = slices[TopSlice];
            int centerCenterSrcY = slices[TopSlice];
            int centerRightSrcY = slices[TopSlice];

            int bottomLeftSrcX = 0;
            int bottomCenterSrcX = slices[LeftSlice];
            int bottomRightSrcX = bitmap.Width - slices[RightSlice];

            int bottomLeftSrcY = bitmap.Height - slices[BottomSlice];
            int bottomCenterSrcY = bitmap.Height - slices[BottomSlice];
            int bottomRightSrcY = bitmap.Height - slices[BottomSlice];

            int rightSliceWidth = slices[RightSlice];
            int leftSliceWidth = slices[LeftSlice];
            // The middle column takes whatever the left and right insets leave. With a width of 30
            // and insets of 10 and 12, it is 8 pixels wide.
            int middleSliceWidth = bitmap.Width - slices[LeftSlice] - slices[RightSlice];

            int topSliceHeight = slices[TopSlice];
            int bottomSliceHeight = slices[BottomSlice];
            int middleSliceHeight = bitmap.Height - slices[TopSlice] - slices[BottomSlice];

            this.topLeftSrc = new Rect(topLeftSrcX, topLeftSrcY, topLeftSrcX + leftSliceWidth, topLeftSrcY + topSliceHeight);
            this.topCenterSrc = new Rect(topCenterSrcX, topCenterSrcY, topCenterSrcX + middleSliceWidth, topCenterSrcY + topSliceHeight);
            this.topRightSrc = new Rect(topRightSrcX, topRightSrcY, topRightSrcX + rightSliceWidth, topRightSrcY + topSliceHeight);

            this.bottomLeftSrc = new Rect(bottomLeftSrcX, bottomLeftSrcY, bottomLeftSrcX + leftSliceWidth, bottomLeftSrcY + bottomSliceHeight);
            this.bottomCenterSrc = new Rect(bottomCenterSrcX, bottomCenterSrcY, bottomCenterSrcX + middleSliceWidth, bottomCenterSrcY + bottomSliceHeight);
            this.bottomRightSrc = new Rect(bottomRightSrcX, bottomRightSrcY, bottomRightSrcX + rightSliceWidth, bottomRightSrcY + bottomSliceHeight);

            this.centerLeftSrc = new Rect(centerLeftSrcX, centerLeftSrcY, centerLeftSrcX + leftSliceWidth, centerLeftSrcY + middleSliceHeight);
            this.centerCenterSrc = new Rect(centerCenterSrcX, centerCenterSrcY, centerCenterSrcX + middleSliceWidth, centerCenterSrcY + middleSliceHeight);
            this.centerRightSrc = new Rect(centerRightSrcX, centerRightSrcY, centerRightSrcX + rightSliceWidth, centerRightSrcY + middleSliceHeight);

            // Setup destination slices.
            int topLeftDestX = 0;
            // On screen the insets go through ConvertToScreenSize, so the corner cells keep their
            // size while the middle cells absorb the rest of the view.
            int topCenterDestX = (int)Utils.Util.ConvertToScreenSize(slices[LeftSlice]);
            // The right column is placed against the right edge of the converted width, so its
            // screen width is the converted right inset.
            int topRightDestX = (int)Utils.Util.ConvertToScreenSize(width) - (int)Utils.Util.ConvertToScreenSize(slices[RightSlice]);

            // The rows are placed from drawRect.Top and drawRect.Bottom, while the columns start
            // at x = 0.
            int topLeftDestY = (int)drawRect.Top;
            int topCenterDestY = (int)drawRect.Top;
            int topRightDestY = (int)drawRect.Top;

            int centerLeftDestX = 0;
            int centerCenterDestX = (int)Utils.Util.ConvertToScreenSize(slices[LeftSlice]);
            int centerRightDestX = (int)Utils.Util.ConvertToScreenSize(width) - (int)Utils.Util.ConvertToScreenSize(slices[RightSlice]);

            int centerLeftDestY = (int)drawRect.Top + (int)Utils.Util.ConvertToScreenSize(slices[TopSlice]);
            int centerCenterDestY = (int)drawRect.Top + (int)Utils.Util.ConvertToScreenSize(slices[TopSlice]);
            int centerRightDestY = (int)drawRect.Top + (int)Utils.Util.ConvertToScreenSize(slices[TopSlice]);

            int bottomLeftDestX = 0;
            int bottomCenterDestX = (int)Utils.Util.ConvertToScreenSize(slices[LeftSlice]);
            int bottomRightDestX = (int)Utils.Util.ConvertToScreenSize(width) - (int)Utils.Util.ConvertToScreenSize(slices[RightSlice]);

            int bottomLeftDestY = (int)drawRect.Bottom - (int)Utils.Util.ConvertToScreenSize(slices[BottomSlice]);
            int bottomCenterDestY = (int)drawRect.Bottom - (int)Utils.Util.ConvertToScreenSize(slices[BottomSlice]);
            int bottomRightDestY = (int)drawRect.Bottom - (int)Utils.Util.ConvertToScreenSize(slices[BottomSlice]);

            int rightDestSliceWidth = (int)Utils.Util.ConvertToScreenSize(slices[RightSlice]);
            int leftDestSliceWidth = (int)Utils.Util.ConvertToScreenSize(slices[LeftSlice]);
            // The middle destination width comes from drawRect's width minus both converted
            // insets. With a width of 200 and insets of 20, it is 160.
            int middleDestSliceWidth = (int)drawRect.Width() - (int)Utils.Util.ConvertToScreenSize(slices[LeftSlice]) - (int)Utils.Util.ConvertToScreenSize(slices[RightSlice]);

            int topDestSliceHeight = (int)Utils.Util.ConvertToScreenSize(slices[TopSlice]);
            int bottomDestSliceHeight = (int)Utils.Util.ConvertToScreenSize(slices[BottomSlice]);
            // The middle destination height is found in the same way, from drawRect's height minus
            // the top and bottom insets.
            int middleDestSliceHeight = (int)drawRect.Height() - (int)Utils.Util.ConvertToScreenSize(slices[TopSlice]) - (int)Utils.Util.ConvertToScreenSize(slices[BottomSlice]);

            this.topLeftDest = new Rect(topLeftDestX, topLeftDestY, topLeftDestX + leftDestSliceWidth, topLeftDestY + topDestSliceHeight);
            // The middle column reaches one pixel further on each side so that truncation in the
            // int casts cannot leave a gap beside the corner cells.
            this.topCenterDest = new Rect(topCenterDestX - 1, topCenterDestY, topCenterDestX + middleDestSliceWidth + 1, topCenterDestY + topDestSliceHeight);
            this.topRightDest = new Rect(topRightDestX, topRightDestY, topRightDestX + rightDestSliceWidth, topRightDestY + topDestSliceHeight);

            this.bottomLeftDest = new Rect(bottomLeftDestX, bottomLeftDestY, bottomLeftDestX + leftDestSliceWidth, bottomLeftDestY + bottomDestSliceHeight);
            this.bottomCenterDest = new Rect(bottomCenterDestX - 1, bottomCenterDestY, bottomCenterDestX + middleDestSliceWidth + 1, bottomCenterDestY + bottomDestSliceHeight);
            this.bottomRightDest = new Rect(bottomRightDestX, bottomRightDestY, bottomRightDestX + rightDestSliceWidth, bottomRightDestY + bottomDestSliceHeight);

            // The middle row reaches one pixel further above and below for the same reason,
            // overlapping the top and bottom rows.
            this.centerLeftDest = new Rect(centerLeftDestX, centerLeftDestY - 1, centerLeftDestX + leftDestSliceWidth, centerLeftDestY + middleDestSliceHeight + 1);
            this.centerCenterDest = new Rect(centerCenterDestX - 1, centerCenterDestY - 1, centerCenterDestX + middleDestSliceWidth + 1, centerCenterDestY + middleDestSliceHeight + 1);
            this.centerRightDest = new Rect(centerRightDestX, centerRightDestY - 1, centerRightDestX + rightDestSliceWidth, centerRightDestY + middleDestSliceHeight + 1);
        }

        public override void BeforeDraw(Canvas canvas)
        {
            // The base class's pre-draw work runs before the slice rectangles are checked.
            base.BeforeDraw(canvas);

            // The rectangles are rebuilt here rather than on each member change, so several
            // updates between draws cost a single rebuild.
            if (this.isSliceLayoutDirty)
            {
                this.UpdateSliceLayout();
                this.isSliceLayoutDirty = false;
            }
        }

        public override void Draw(Canvas canvas)
        {
            // A hidden view paints nothing, even when a bitmap and a layout are ready.
            if(!isVisible)
            {
                return;
            }

            // The middle row is drawn last, so its one-pixel overlap covers the edges of the top
            // and bottom rows.
            if (this.bitmap != null)
            {
                canvas.DrawBitmap(this.bitmap, topLeftSrc, topLeftDest, fillPaint);
                canvas.DrawBitmap(this.bitmap, topCenterSrc, topCenterDest, fillPaint);
                canvas.DrawBitmap(this.bitmap, topRightSrc, topRightDest, fillPaint);

                canvas.DrawBitmap(this.bitmap, bottomLeftSrc, bottomLeftDest, fillPaint);
                canvas.DrawBitmap(this.bitmap, bottomCenterSrc, bottomCenterDest, fillPaint);
                canvas.DrawBitmap(this.bitmap, bottomRightSrc, bottomRightDest, fillPaint);

                canvas.DrawBitmap(this.bitmap, centerLeftSrc, centerLeftDest, fillPaint);
                canvas.DrawBitmap(this.bitmap, centerCenterSrc, centerCenterDest, fillPaint);
                canvas.DrawBitmap(this.bitmap, centerRightSrc, centerRightDest, fillPaint);
            }
        }
    }
}
