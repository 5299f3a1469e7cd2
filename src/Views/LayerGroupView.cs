/*
 * Group view that draws its own visible children, each through BeforeDraw, Draw and AfterDraw, in
 * list order, so later children paint over earlier ones.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;

using HMI.Core;

namespace HMI.Views
{
	public class LayerGroupView : GroupView
	{
		
		public LayerGroupView(CoreStruct coreStruct, DisplayObjectView theParentView = null)
			: base(coreStruct, theParentView)
		{
		}
		
		protected override void Initialize()
		{
			base.Initialize();
		}
		
		public override void Draw(Canvas canvas)
		{
			foreach(DisplayObjectView childView in childViews) {
				if(childView.isVisible) {
					childView.BeforeDraw(canvas);
					childView.Draw(canvas);
					childView.AfterDraw(canvas);
				}
			}
		}
	}
}
