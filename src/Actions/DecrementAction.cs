/*
 * Lowers the result value by one step on each run, skipping the run while the result is marked
 * unreliable.
 */
using HMI.Core;

namespace HMI.Actions
{
	public class DecrementAction : ResultAction
	{
		public DecrementAction(CoreStruct coreStruct)
			: base(coreStruct)
		{
		}
		
        public DecrementAction(string name, string type, IValue result)
			: base(name, type, result)
		{
		}
		
		#region *** HMIActionSpecialized Methods
		/// <summary>
		/// Execution needs the base conditions plus a result that is not unreliable.
		/// </summary>
		protected override bool ConfirmExecute(CoreObject sender)
		{
            return base.ConfirmExecute(sender) && !resultValue.IsUnreliable;
		}
		
		protected override void CommitExecute(CoreObject sender)
		{
			resultValue.Decrement();
		}
		#endregion
	}
}
