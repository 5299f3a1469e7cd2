using Android.Content;
using Android.Content.Res;
using HMI.Activities;
using HMI.Projects;

namespace HMI.Utils
{
	/// <summary>
	/// Program-wide state. The application class and HMIActivity set it before anything reads it.
	/// </summary>
	public static class Global
	{
		public static Context Context;
		public static HMIActivity Activity;
		public static Project Project;
		public static Platform Platform;
		public static AssetManager Assets;
		public static float ScreenScale = 1;
	}
}
