/*
 * Starts a named trigger through the project's trigger manager. The name comes from the
 * TriggerName member.
 */
using System;

using HMI.Core;
using HMI.Utils;

namespace HMI.Actions
{
	public class StartTriggerAction : HMIAction
	{
		public const string ACTION_NAME = "StartTrigger";
		
		private const string TRIGGER_NAME = "TriggerName";
		
		private string triggerName;
		
		public StartTriggerAction(CoreStruct coreStruct)
			: base(coreStruct)
		{
		}


		#region *** CoreStruct Interface Methods
		
		/// <summary>
		/// Only TriggerName is read here. Conversion errors are logged, and the previous name is
		/// kept.
		/// </summary>
		public override void UpdateMember(CoreObject member)
		{
			base.UpdateMember(member);
			try
			{
				switch(member.Name)
				{
					case TRIGGER_NAME:
						if (member is CoreValue)
							triggerName = ((CoreValue)member).ValueAsString();
						break;
				}
			}
			catch (Exception exc)
			{
				Trace.Debug("Error in UpdateMember() for StartTriggerAction");
			}
		}
		#endregion
	
		protected override void CommitExecute(CoreObject sender)
		{
            // An unknown name returns false and is ignored. A known trigger is queued to run now,
            // if its manager is active.
            Global.Project.ActionTriggerManager.NotifyItemNamed(triggerName);
        }
	}
}
