using System;
using HMI.Core;
using HMI.Utils;

namespace HMI.Views
{
	/// <summary>
	/// A part whose icon child is scaled to fit inside the switch while keeping its aspect ratio.
	/// </summary>
	internal class SwitchPartView : PartView 
	{
		#region Members

		// instance data
		protected string iconViewPath;
		protected DisplayObjectView iconView;
		protected float imageScale;

		#endregion

		#region Construction

		/// <summary>
		/// Constructor
		/// </summary>
		public SwitchPartView(CoreStruct coreStruct, DisplayObjectView theParentView = null) : base (coreStruct, theParentView)
		{ }

		#endregion

		#region Methods

		protected override void Initialize()
		{
			// Do the base class initialization
			base.Initialize ();

			coreStruct.AddMember (new CoreValueFloat ("ImageScale", 100.0f));
		}

		protected override void CreateChildViews()
		{
			base.CreateChildViews();

			UpdateIconView ();
		}

		private void UpdateIconView()
		{
			// Setting IconViewPath alone does not refit the icon. Only ImageScale changes and
			// CreateChildViews do, and only once the path is known.
			if (iconViewPath == null) {
				return;
			}

			// figure out which image we have to work with
			if (iconView == null) {
				// make sure we have an icon view
				iconView = FindChildViewByPath (iconViewPath);
			}

			if (iconView != null) {
				// Example: a switch 100×60 with an icon 50×50 and ImageScale 100 gives min(2, 1.2)
				// × 100 = 120.
				float minRatio = Math.Min (width / iconView.width, height / iconView.height);
				float newImageScale = imageScale * minRatio;

				iconView.coreStruct.BeginTransaction ();
				iconView.coreStruct.SetMemberFloatValue ("Scale", newImageScale);
				iconView.coreStruct.EndTransaction ();
			}
		}

		/// <summary>
		/// A change to the coreStruct member is being reported
		/// </summary>
		/// <remarks>This method is overridden to intercept changes to values that require additional processing.</remarks>
		/// <param name="property">The member that was changed</param>
		public override void UpdateMember(CoreObject member)
		{
			base.UpdateMember (member);

			try
			{
				switch (member.Name)
				{
				case "IconViewPath":
					iconViewPath = (member as CoreValue).ValueAsString();
					break;

				case "ImageScale":
					imageScale = (member as CoreValue).ValueAsFloat();
					UpdateIconView();
					break;
				}
			}
			catch (System.Exception )
			{
				Trace.Debug("Error in UpdateMember() for SwitchPartView");
			}

		}

		#endregion
	}
}
