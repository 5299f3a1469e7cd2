/*
 * Hosts a display object's drawing and touch handling inside an Android AbsoluteLayout. It takes
 * its size from the DisplayObjectView and its position from a frame rectangle. It passes every
 * draw and touch event to that object, and it posts invalidation to the UI thread, where it also
 * repaints the nearest enclosing panel view.
 */
using System.Linq;
using HMI.Utils;
using HMI.Core;
using Android.Views;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Widget;

namespace HMI.Views {
  public class NativeView : AbsoluteLayout {
  
    protected DisplayObjectView displayObjectView;

    public NativeView(Android.Content.Context context, DisplayObjectView view, Android.Graphics.RectF frame) : base(context) {
      displayObjectView = view;
      // A ViewGroup skips OnDraw by default, so without this nothing would be painted; children
      // are left unclipped so they may draw past these bounds.
      SetWillNotDraw(false);
      SetClipChildren(false);
      UpdateFrame(frame);
    }

    protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) {
      // The size is the display object's width and height truncated to whole pixels.
      SetMeasuredDimension((int)displayObjectView.width, (int)displayObjectView.height);
      base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
    }

    protected override void OnLayout(bool changed, int left, int top, int right, int bottom) {
      base.OnLayout(changed, left, top, right, bottom);
    }

    protected override void OnSizeChanged(int w, int h, int oldw, int oldh) {
      base.OnSizeChanged(w, h, oldw, oldh);
    }


    //
    // Update Frame
    //
    public void UpdateFrame(RectF frame) {
      if (frame != null) {
        // Frame values are truncated, so a left edge of 10.7 lands at 10; a null frame keeps the
        // current layout parameters.
        Android.Widget.AbsoluteLayout.LayoutParams rect = new Android.Widget.AbsoluteLayout.LayoutParams((int) frame.Width(), (int) frame.Height(), (int) frame.Left, (int) frame.Top);
        this.LayoutParameters = rect;
      }
    }

    protected override void Dispose(bool disposing) {
      base.Dispose(disposing);
    }

    //
    // May also be called, by broadcast message, from other processes/threads
    public override void Invalidate() {
      if (Global.Activity.IsFinishing) return;

      Global.Activity.RunOnUiThread(() => {
        base.Invalidate();
        IViewParent parent = this.Parent;
        while (parent != null) {
          // The walk steps up before testing, so the immediate parent is never checked; only the
          // first panel view above it is invalidated.
          parent = parent.Parent;
          var panelView = parent as PanelView._PanelView;
          if (panelView != null) {
            panelView.Invalidate();
            break;
          }
        }
      });      
    }

    protected override void OnDraw(Canvas canvas) {
      // Save and Restore keep the translation and any BeforeDraw changes out of base.OnDraw.
      canvas.Save();
      if (displayObjectView.IsContentView) {
        // Content views are shifted by the layer border size on both axes, so their drawing starts
        // inside the border and turns and scales about the element's own centre.
        canvas.Translate(displayObjectView.LayerBorderSize(), displayObjectView.LayerBorderSize());
      }
      displayObjectView.BeforeDraw(canvas);
      displayObjectView.Draw(canvas);
      displayObjectView.AfterDraw(canvas);
      canvas.Restore();
      base.OnDraw(canvas);
    }

    //
    // Return true if the gesture was handled, else false
    public override bool OnTouchEvent(MotionEvent ev) {
      return displayObjectView.OnTouchEvent(ev);
    }

  }
}
