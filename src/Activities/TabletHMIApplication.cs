using System;
using System.IO;
using Android.App;
using HMI.Utils;
using HMIEngine.Expression;

namespace HMI.Activities
{
	/// <summary>
	/// Kept by the application for the panels; nothing reads it yet.
	/// </summary>
	public class BravoVelPreferenceManager
	{
	}

	/// <summary>
	/// Sets the program-wide context, assets and platform before any activity starts.
	/// </summary>
	[Application]
	public class TabletHMIApplication : Application
	{
		public BravoVelPreferenceManager preferenceManager = new BravoVelPreferenceManager();

		public override void OnCreate()
		{
			base.OnCreate();
			Global.Context = this;
			Global.Assets = Assets;
			Global.Platform = new Platform();
			ExpressionRoot.RootDirectory = Path.Combine(AppContext.BaseDirectory, "Assets");
		}
	}
}
