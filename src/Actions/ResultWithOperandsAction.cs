/*
 * Base class for actions that compute a result from a named set of operands. Operands come either
 * from the constructor or from an "Operands" struct member. EstablishVariableLink links every
 * operand that is an IValue. Before an action may run, ConfirmExecute also requires every
 * reference operand to be usable.
 */
using System;

using HMI.Core;
using HMI.Utils;

namespace HMI.Actions
{
	public abstract class ResultWithOperandsAction : ResultAction
	{
        /// <summary>
        /// Must be non-null before EstablishVariableLink or any execution check, because both
        /// iterate its members directly.
        /// </summary>
        public CoreStruct operands;
		
        public ResultWithOperandsAction(CoreStruct coreStruct)
			: base(coreStruct)
		{
		}

        public ResultWithOperandsAction(string name, string type, IValue result, CoreStruct operands)
			: base(name, type, result)
		{
            this.operands = operands;
		}
		
		#region *** CoreStruct Interface Methods
		
		/// <summary>
		/// Only an "Operands" member that is a CoreStruct replaces the operand set. Failures are
		/// logged, and the previous set is kept.
		/// </summary>
		public override void UpdateMember(CoreObject member)
		{
			base.UpdateMember(member);
			
			try
			{
				switch (member.Name)
				{
					case "Operands":
                        if (member is CoreStruct)
						{
                            operands = (CoreStruct)member;
						}
						break;
				}
			}
			catch (Exception exception)
			{
				Trace.Debug("Error in UpdateMember() for ResultWithOperandsAction");
				Trace.Debug(exception.Message);
			}
		}
        /// <summary>
        /// Links the result through the base class, then each operand that implements IValue. Other
        /// members are skipped.
        /// </summary>
        public override void EstablishVariableLink()
        {
            base.EstablishVariableLink();
            foreach (CoreObject operand in operands.Members.Values)
            {
                if (operand is IValue)
                    Util.EstablishVariableLink(operand as IValue);
            }
        }
        #endregion

        /// <summary>
        /// Returns false as soon as one operand is a reference that can't be used.
        /// </summary>
        public virtual bool ReferencesAreValid()
        {
            foreach (CoreObject valueOfMember in operands.Members.Values)
            {
                if (valueOfMember is CoreValueRef)
                {
                    CoreValueRef val = valueOfMember as CoreValueRef;
                    
                    // A reference that was never pointed at anything blocks execution.
                    if (val.RefType == CoreValueRefType.NotASetRef) //NotASetRef
                    {
                        return false;
                    }

                    // A remote reference blocks execution while it is unreliable or until it has
                    // received its first value.
                    if (val.RefType == CoreValueRefType.RemoteVarRef)
                    {
                        if (val.IsUnreliable || !val.HasBeenSet)
                        {
                            return false;
                        }
                    }                 
                }
            }
            // Plain values, and references of other kinds, always pass. An empty operand set
            // passes as well.
            return true;
        }


        /// <summary>
        /// Adds the operand-reference check after the base result checks.
        /// </summary>
        protected override bool ConfirmExecute(CoreObject sender)
        {
            return base.ConfirmExecute(sender) && ReferencesAreValid();
        }
    }
}
