using System;
using Android.Views;

namespace MonoDroid.ActionBarSample
{	
	/// <summary>
	/// Action bar action interface.
	/// </summary>
	/// <remarks>Classes that implement this interface are used to define items that will appear in the action bar
	/// and the action bar's overflow menu.</remarks>
	public interface IActionBarAction
	{
		/// <summary>
		/// Gets the drawable.
		/// </summary>
		/// <returns>The ID of the image resource.</returns>
		int GetDrawable();

		/// <summary>
		/// Perform the action.
		/// </summary>
		/// <param name="view">The view that contains this action.</param>
		/// <remarks>This callback is invoked when a user touches the action button in the action bar's overflow menu,
		/// or in the action bar.</remarks>
		void PerformAction(View view);
	};
}
