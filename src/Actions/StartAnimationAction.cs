/*
 * Starts a named animation. It looks in the current panel's animation manager first and then in
 * the project-wide one. The name comes from the AnimationName member.
 */
using System;

using HMI.Core;
using HMI.Utils;

namespace HMI.Actions
{
	public class StartAnimationAction : HMIAction
	{
		public const string ACTION_NAME = "StartAnimation";
		
		private const string ANIMATION_NAME = "AnimationName";
		
		private string animationName;
		
		public StartAnimationAction(CoreStruct coreStruct)
			: base(coreStruct)
		{
		}


		#region *** CoreStruct Interface Methods
		
		/// <summary>
		/// Only AnimationName is read here. Conversion errors are logged, and the previous name is
		/// kept.
		/// </summary>
		public override void UpdateMember(CoreObject member)
		{
			base.UpdateMember(member);
			try
			{
				switch(member.Name)
				{
					case ANIMATION_NAME:
						if (member is CoreValue)
                            animationName = ((CoreValue)member).ValueAsString();
						break;

				}
			}
			catch (Exception exc)
			{
				Trace.Debug("Error in UpdateMember() for StartAnimationAction");
			}
		}
		#endregion
	
		protected override void CommitExecute(CoreObject sender)
		{
            // NotifyItemNamed returns false only when no animation has this name, so the project
            // manager is tried only on a miss.
            if (!Global.Project.CurrentPanel.AnimationManager.NotifyItemNamed(animationName))
            {
                // If neither manager knows the name, nothing happens.
                Global.Project.AnimationManager.NotifyItemNamed(animationName);
            }
		}
	}
}
