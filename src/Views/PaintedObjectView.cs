/*
 * Keeps the fill and stroke Paints for a display object in step with its Color, Alpha and stroke
 * members. UpdateMember creates each Paint the first time a member needs it, stores the colors and
 * sets dirty flags. The colors reach the Paints only when UpdateRect calls UpdateColors, which
 * calls ApplyColorToPaint. That method sets either a solid color or a gradient shader sized from
 * the struct's Width and Height. Draw does nothing here, and derived views draw with these Paints.
 */
using System;
using System.Linq;
using HMI.Core;
using HMI.Utils;
using Android.Graphics;

namespace HMI.Views {
  // A DisplayObjectView that uses a fillPaint for fill
  public class PaintedObjectView : DisplayObjectView {

    /// <summary>
    /// Both Paints stay null until a member that uses them arrives, so derived code must allow for
    /// null.
    /// </summary>
    public Paint fillPaint;
    public Paint strokePaint;
    /// <summary>
    /// Both flags start true in Initialize, so the first UpdateColors applies any color already
    /// set.
    /// </summary>
    public bool isFillColorDirty;
    public bool isStrokeColorDirty;
    public CoreValueColor fillColor;
    public CoreValueColor strokeColor;

    public PaintedObjectView(CoreStruct coreStruct, DisplayObjectView theParentView) : base(coreStruct, theParentView) {
    }

    protected override void Initialize() {
      base.Initialize();
      fillPaint = null;
      strokePaint = null;
      isFillColorDirty = true;
      isStrokeColorDirty = true;
    }

    public override void Dispose()
    {
      if(fillPaint != null)
        fillPaint.Dispose();
      fillPaint = null;
      if(strokePaint != null)
        strokePaint.Dispose();
      strokePaint = null;
  		base.Dispose();
    }

    protected void AllocateFillPaint() {
      if(fillPaint == null) {
        // Each Paint is created only once and keeps its cap, join and width across later color
        // changes.
        fillPaint = new Paint(PaintFlags.AntiAlias);
        fillPaint.SetStyle(Paint.Style.Fill);
      }
    }

    protected void AllocateStrokePaint() {
      if(strokePaint == null) {
        strokePaint = new Paint(PaintFlags.AntiAlias);
        strokePaint.SetStyle(Paint.Style.Stroke);
      }
    }

    public override void UpdateMember(CoreObject member) {
      base.UpdateMember(member);
      try {
        Trace.Info("PaintedObjectView: member=" + member.Name);
        String attribute = member.Name;
        if("Color".Equals(attribute)) {
  				AllocateFillPaint();
          var cf = CoreValueRef.DereferenceValue((CoreValue) member);
          if(cf is CoreValueColor) {
            // An Alpha that came before the first color is applied to it now
            bool alphaWaits = fillColor == null && coreStruct.GetMember("Alpha") != null;
            fillColor = cf as CoreValueColor;
            if(alphaWaits) {
              UpdateMemberByName("Alpha");
            }
          }
          isFillColorDirty = true;
          NeedsRedraw = true;
        }
  			else if("Alpha".Equals(attribute)) {
          // Alpha is kept even with no color yet, so the Color branch can apply it once a color
          // arrives.
          alpha = ((CoreValue) member).ValueAsFloat();
  				AllocateFillPaint();
          // copy colors to new shaders with alpha...
          if(fillColor != null) {
  				  // For example, an alpha of 0.5 gives 127 (truncated), and the RGB bytes of
  				  // SolidColor are kept while its alpha byte is replaced.
  				  var alphaScaleFactor = (int) (alpha * 255.0f);
  				  var f1 = (fillColor.SolidColor >> 16) & 255; //RED
  				  var f2 = (fillColor.SolidColor >> 8) & 255;  //GREEN
  				  var f3 = (fillColor.SolidColor >> 0) & 255;  //BLUE          
  				  fillColor.SolidColor = (int) Android.Graphics.Color.Argb(alphaScaleFactor,f1,f2,f3);        
          }

  				// Unlike the color branches, this one sets no redraw, so the new alpha shows on
  				// the next redraw from elsewhere.
  				isFillColorDirty = true;
  			}
  			else if("StrokeColor".Equals(attribute)) {
  				AllocateStrokePaint();
          var cf = CoreValueRef.DereferenceValue((CoreValue) member);
          if(cf is CoreValueColor) {
            strokeColor = cf as CoreValueColor;
          }
          isStrokeColorDirty = true;
          NeedsRedraw = true;
  			}
  			else if("StrokeCap".Equals(attribute)) {
  				AllocateStrokePaint();
					// The integer member value is cast straight to the cap type; like every branch
					// here, a failure is only logged by the catch below.
					strokePaint.StrokeCap = (Paint.Cap) ((CoreValue) member).ValueAsInt();
  			}
   			else if("StrokeJoin".Equals(attribute)) {
  				AllocateStrokePaint();
					strokePaint.StrokeJoin = (Paint.Join) ((CoreValue) member).ValueAsInt();
  			}
  			else if("StrokeWidth".Equals(attribute)) {
  				AllocateStrokePaint();
					// The width is stored in screen pixels, which ApplyColorToPaint converts back
					// when it sizes a gradient for a zero-height or zero-width line.
					strokePaint.StrokeWidth = Util.ConvertToScreenSize(((CoreValue) member).ValueAsFloat());
  			}
      }
      catch (Exception e)
      {
        Utils.Trace.Debug("Error in UpdateMember() for PaintedObjectView");
      }
    }

    // Update the cached x,y and bounds of this DisplayObjectView and 
    // return a value indicating whether the bounding coordinates have changed
    public override bool UpdateRect()
    {
      if (base.UpdateRect()) {
        // Gradient shaders hold absolute pixel coordinates taken from the size, so they must be
        // rebuilt when the bounds change, while solid colors need no rebuild.
        if(fillColor != null && fillColor.IsGradient) {
          isFillColorDirty = true;
        }
        if(strokeColor != null && strokeColor.IsGradient) {
          isStrokeColorDirty = true;
        }

        UpdateColors();
        return true;
  	  }
      // Colors are applied even when the bounds are unchanged, so pending member updates still
      // reach the Paints.
      UpdateColors();
      return false;
    }

    public virtual void UpdateColors() {
      if(isFillColorDirty) {
        // If the paint is still null, nothing is applied but the flag is cleared anyway.
        ApplyColorToPaint(fillColor, fillPaint);
        isFillColorDirty = false;
      }
      if(isStrokeColorDirty) {
        ApplyColorToPaint(strokeColor, strokePaint);
        isStrokeColorDirty = false;
      }
    }

    public override void Draw(Canvas canvas) {
    }

    public void ApplyColorToPaint(CoreValueColor color, Paint paint) {
      if(color != null && paint != null) {
        if(color.IsGradient == false) {
          // The old shader is cleared because it would otherwise keep painting over the solid
          // color.
          paint.SetShader(null);
          paint.Color = new global::Android.Graphics.Color(color.SolidColor);
        }
        else {
          // Width and Height are in design units and are scaled to screen pixels for each
          // coordinate below.
          float width = coreStruct.GetMemberValue("Width").ValueAsFloat();
          float height = coreStruct.GetMemberValue("Height").ValueAsFloat();

          switch(color.GradientType) {
            case GradientType.Linear:
              // gradient coordinates are given in the range 0.0 - 1.0 (percent of width/height of object)
              // gradientStart and gradientEnd are unpacked into 4 values
              try {
                float xoffset = 0;
                float yoffset = 0;
                // A stroked line with zero height or width uses the stroke width as its extent,
                // and the half offset centers the gradient on the line. For example, a 4 px stroke
                // with height 0 spans 4 px with yoffset 2. The stroke width is in screen pixels
                // already, so the extent is taken back to design units.
                if(paint.StrokeWidth > 0) {
                  if(height == 0) {
                    height = Util.ConvertFromScreenSize(paint.StrokeWidth);
                    yoffset = paint.StrokeWidth / 2f;
                  }
                  if(width == 0) {
                    width = Util.ConvertFromScreenSize(paint.StrokeWidth);
                    xoffset = paint.StrokeWidth / 2f;
                  }
                }
                // For example, a start of (0, 0) and an end of (1, 0) on a 100-unit-wide object
                // runs the gradient across the full scaled width, shifted left by xoffset.
                float x0 = color.GradientStart[0] * Util.ConvertToScreenSize(width) - xoffset;
                float y0 = color.GradientStart[1] * Util.ConvertToScreenSize(height) - yoffset;
                float x1 = color.GradientEnd[0] * Util.ConvertToScreenSize(width) - xoffset;
                float y1 = color.GradientEnd[1] * Util.ConvertToScreenSize(height) - yoffset;
                Shader shader = new LinearGradient(x0, y0, x1, y1, color.GradientColors, color.GradientPositions, Shader.TileMode.Clamp);
                paint.SetShader(shader);
              }
              catch (Exception) {
                // Hot pink marks a gradient that could not be built.
                paint.Color = global::Android.Graphics.Color.HotPink;
              }
              break;
            case GradientType.Radial:
              // The radial shader is set later on the UI thread, so this method returns before it
              // exists; the redraw below makes it appear.
              Global.Activity.RunOnUiThread(() => {
                try {
                  PointF center = new PointF(color.GradientStart[0] * Util.ConvertToScreenSize(width), color.GradientStart[1] * Util.ConvertToScreenSize(height));
                  // The radius is half the scaled width, whatever the height, so a tall object
                  // gets a circular gradient sized by its width.
                  Shader rg = new RadialGradient(center.X, center.Y, Util.ConvertToScreenSize(width) / 2f,
                                                 color.GradientColors, color.GradientPositions, Shader.TileMode.Clamp);
                  paint.SetShader(rg);
                  // A redraw is scheduled only when none is pending already.
                  if(!NeedsRedraw) {
                    NeedsRedraw = true;
                    ScheduleRedraw();
                  }
                }
                catch (Exception) {
                  paint.Color = global::Android.Graphics.Color.HotPink;
                }
              });
              break;
            default:
              // Any other gradient type falls back to hot pink.
              paint.Color = global::Android.Graphics.Color.HotPink;
              break;
          }
        }
      }
    }

  }

}
