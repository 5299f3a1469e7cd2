using System;
using System.Timers;
using HMI.Core;
using Android.Graphics;

namespace HMI.Views {
  /// <summary>
  /// Draws a nine-patch image stretched into drawRect. Nothing is drawn while ninePatchImage is
  /// null.
  /// </summary>
  class NinePatchImageView : PaintedObjectView {

		Android.Graphics.NinePatch ninePatchImage; //Java class that has: Canvas/draw; Rect/getPadding, Bitmap/getBitmap; Paint/getPaint, public Boolean hasAlpha(), public void setPaint(Paint p), public int getDensity(), public void setDensity(int density)

    public NinePatchImageView(CoreStruct coreStruct, DisplayObjectView theParentView = null) : base(coreStruct, theParentView) {
      ninePatchImage = null;
    }

    public override void Dispose()
    {
      if(ninePatchImage != null)
        ninePatchImage.Dispose();
      ninePatchImage = null;
  		base.Dispose();
    }

  	public override void UpdateMember(CoreObject member)
  	{
  	  base.UpdateMember(member);
  		// Errors are logged and swallowed, so one bad member does not stop later updates.
  		try
  		{
  			String attribute = member.Name;
  			// Image
  			if ("Source".Equals(attribute))
  			{
        }
  		}
  		catch (Exception e)
  		{
  			Utils.Trace.Debug("Error in UpdateMember() for NinePatchImageView");
  		}
  	}

    public override void Draw(Canvas canvas)
    {
      if(!isVisible)
        return;
      if(ninePatchImage != null)
        ninePatchImage.Draw(canvas, drawRect);
    }

  } // NinePatchImageView
}
