/*
 * A grid view that, while expanded is true, measures against a huge AtMost height so all rows fit.
 * It then fixes its layout height to that result; otherwise it measures normally.
 */
using Android.Content;
using Android.Util;
using Android.Widget;
using Android.Views;

namespace HMI
{
	public class ExpandableGridView: GridView
	{
		public bool expanded = true;

		public ExpandableGridView(Android.Content.Context context, Android.Util.IAttributeSet attrs)
			: base(context, attrs)
		{

		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			if (expanded)
			{
				int mode = View.MeasureSpec.MakeMeasureSpec(536870911, MeasureSpecMode.AtMost);



				base.OnMeasure(widthMeasureSpec, mode);
				// Copying the measured height into LayoutParameters makes the parent size the grid
				// to its full content height rather than letting it scroll.
				this.LayoutParameters.Height = this.MeasuredHeight;


			}
			else
			{

				base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
			}
		}


	}

}
