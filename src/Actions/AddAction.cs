/*
 * Adds the operand value into the result value each time the action runs, and only while the
 * result is not marked unreliable.
 */
using HMI.Core;
using HMI.Utils;

namespace HMI.Actions
{
	public class AddAction : ResultWithOperandAction
	{
		public AddAction(CoreStruct coreStruct)
			: base(coreStruct)
		{
		}
		
        public AddAction(string name, string type, IValue result, IValue operand)
			: base(name, type, result, operand)
		{
		}
		
		#region *** HMIActionSpecialized Methods
		/// <summary>
		/// The base checks must pass as well. If the result is unreliable, CommitExecute is skipped
		/// and the result is left unchanged.
		/// </summary>
		protected override bool ConfirmExecute(CoreObject sender)
		{
            return base.ConfirmExecute(sender) && !resultValue.IsUnreliable;
		}
		protected override void CommitExecute(CoreObject sender)
		{
			resultValue.Add(operandValue);
		}
		#endregion
	}
}
