/*
 * Ends the project by finishing the global activity when the action runs. It reads no members of
 * its own.
 */
using HMI.Core;
using HMI.Utils;

namespace HMI.Actions
{
	public class CloseProjectAction : HMIAction
	{
		public CloseProjectAction(CoreStruct coreStruct)
			: base(coreStruct)
		{
		}
		
		protected override void CommitExecute(CoreObject sender)
		{
            Global.Activity.Finish();
		}
	}
}
