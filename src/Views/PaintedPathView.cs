using System;
using System.Linq;
using HMI.Core;
using HMI.Utils;
using Android.Graphics;

namespace HMI.Views {
  /// <summary>
  /// Base for shapes drawn from a Path. Subclasses build the path in CreatePath, and it is rebuilt
  /// after X, Y, Width or Height change.
  /// </summary>
  public class PaintedPathView : PaintedObjectView {

    public Path path;
    protected bool requiresEOClip;
    public bool PathIsDirty { get; set; }

    public PaintedPathView(CoreStruct coreStruct, DisplayObjectView theParentView) : base(coreStruct, theParentView) {
    }

    protected override void Initialize() {
      base.Initialize();
      PathIsDirty = false;
      path = null;
      requiresEOClip = false;
    }

    // Because the subclasses will not be completely instantiated until base classes have finished instantiation
    // we call this method from each derived class, after its constructor. Convenient place for code common to all
    // CoreObject view instances. Must be called only once from the base-most class of another derived CoreObjectView.
    protected override void PostInitialize() {
      base.PostInitialize();
      CreatePath();
      // The path was just built, so any dirty flag set by member updates during initialization is
      // cleared.
      PathIsDirty = false;
    }

    public override void Dispose()
    {
      if(path != null)
        path.Dispose();
      path = null;
  		base.Dispose();
    }

    // PaintedPathView overrides this from DisplayObjectView
    public override void PostUpdate()
    {
      // Skipped until initialized; PostInitialize builds the first path.
      if (!IsCoreObjectViewInitialized) return;
      base.PostUpdate(); // so that everything here is instantiated prior...
      UpdatePath();
    }

    public void UpdatePath() {
      if(PathIsDirty) {
  			CreatePath();
        PathIsDirty = false;
        NeedsRedraw = true;
        ScheduleRedraw();
      }
    }

    protected virtual void CreatePath() {
    }

    public override void Draw(Canvas canvas) {
      FillAndStrokePathWithPaints(canvas, path, fillPaint, strokePaint);
    }

    // For drawing a polygon path with a solid or linear gradient fill
    protected void FillPathWithPaint(Canvas canvas, Path path, Paint paint) {
      if(canvas == null || path == null || paint == null)
        return;
      // EvenOdd makes nested or overlapping subpaths leave holes.
      path.SetFillType(Path.FillType.EvenOdd);
      canvas.DrawPath(path, paint);
    }

    // For drawing open paths with no fill, solid or gradient stroke
    protected void StrokePathWithPaint(Canvas canvas, Path path, Paint paint) {
      if(canvas == null || path == null || paint == null)
        return;
      canvas.DrawPath(path, paint);
    }

    protected void FillAndStrokePathWithPaints(Canvas canvas, Path path, Paint fillPaint, Paint strokePaint) {
      // Fill comes first so the stroke stays on top of it.
      FillPathWithPaint(canvas, path, fillPaint);
      StrokePathWithPaint(canvas, path, strokePaint);
		}

    // For drawing a text path with a solid or linear gradient fill
    protected void FillTextWithPaint(Canvas canvas, Path textPath, Paint paint) {
      // Flips the y axis for text paths. The flip stays on the canvas after this returns.
      canvas.Scale(1.0f, -1.0f);
      FillPathWithPaint(canvas, textPath, paint);
    }

    public virtual void UpdateLayoutWithPointCoordinates(float[] coords) {
      try {
        float minX = 0;
        float maxX = 0;
        float minY = 0;
        float maxY = 0;
        // coords holds interleaved x,y pairs, with x at even indexes and y at odd ones. For
        // example, [10,5, 30,25] gives X 10, Y 5, Width 20, Height 20. An empty array gives all
        // zeros.
        for(int i = 0; i < coords.Length; i++) {
          float p = coords[i];
          if(i == 0) {
            minX = p;
            maxX = p;
          }
          else if(i == 1) {
            minY = p;
            maxY = p;
          }
          else if((i % 2) == 0) {
            if(p < minX) minX = p;
            if(p > maxX) maxX = p;
          }
          else {
            if(p < minY) minY = p;
            if(p > maxY) maxY = p;
          }
        }
        var w = maxX - minX;
        var h = maxY - minY;
        // The same bounds go to the struct and to its layout, each inside a transaction so all
        // four values change together.
        coreStruct.BeginTransaction();
        coreStruct.SetMemberFloatValue("X", minX);
        coreStruct.SetMemberFloatValue("Y", minY);
        coreStruct.SetMemberFloatValue("Width", w);
        coreStruct.SetMemberFloatValue("Height", h);
        coreStruct.EndTransaction();
        CoreStruct layout = GetLayout(coreStruct);
        layout.BeginTransaction();
        layout.SetMemberFloatValue("X", minX);
        layout.SetMemberFloatValue("Y", minY);
        layout.SetMemberFloatValue("Width", w);
        layout.SetMemberFloatValue("Height", h);
        layout.EndTransaction();
      }
      catch {
        Trace.Debug("Error on PaintedPathView.UpdateLayoutWithPointCoordinates()");
      }
    }

    public virtual float[] GetCoordinatesBasedOnOrigin(float[] coords) {
      try {
        // coords path to modify so that it starts with 0,0 coordinates regardless of the structure's x,y values
        var newCoords = new float[coords.Length];
        // Shifts each point by the view's x,y; for example, x=10, y=5 turns [12,8] into [2,3].
        // Null is returned on failure.
        for(int i = 0; i < coords.Length; i++) {
          if((i % 2) == 0)
            newCoords[i] = coords[i] - this.x;
          else
            newCoords[i] = coords[i] - this.y;
        }
        return newCoords;
      }
      catch {
        Trace.Debug("Error on PaintedPathView.GetCoordinatesBasedOnOrigin()");
      }
      return null;
    }

    public virtual float[] GetNativeCoordinates(float[] coords) {
      var newCoords = new float[coords.Length];
      for(int i = 0; i < coords.Length; i++) {
        // Each coordinate is converted to screen pixels independently.
        newCoords[i] = Util.ConvertToScreenSize(coords[i]);
      }
      return newCoords;
    }

    public override void UpdateMember(CoreObject member)  {
      base.UpdateMember(member);
      try {
        // Only geometry members mark the path dirty. It is rebuilt on the next PostUpdate.
        switch(member.Name) {
          case "X": PathIsDirty = true; break;
          case "Y": PathIsDirty = true; break;
          case "Width": PathIsDirty = true; break;
          case "Height": PathIsDirty = true; break;
        }
      }
      catch (Exception e) {
        Utils.Trace.Debug(e.Message);
      }
    }



  }
}
