/*
 * Lets a type receive an Android MotionEvent and answer with a bool result.
 */
using Android.Views;
namespace HMI.Actions
{
	public interface ITouchable
	{
		bool OnTouchEvent(MotionEvent ev);	
	}
}
