using Android.App;
using HMI.Activities;
using HMI.Utils;

namespace HMI.Tests
{
	/// <summary>
	/// The program-wide state the application sets before its activity starts: the application
	/// (Global.Context, Assets, Platform) and an activity for the panels to live in.
	/// </summary>
	public static class TestApp
	{
		static readonly object gate = new object();

		public static void Start()
		{
			lock (gate)
			{
				if (!(Application.Current is TabletHMIApplication))
					new TabletHMIApplication().OnCreate();
				Global.Context = Application.Current;
				if (Global.Activity == null)
					Global.Activity = new HMIActivity();
				Global.ScreenScale = 1;
			}
		}
	}
}
