/*
 * Base for actions that combine a result with an operand. It binds the member named Operand and
 * links it after the condition and the result. It extends the confirm chain so that execution
 * needs a present, set and reliable operand on top of every ResultAction rule.
 */
using System;
using HMI.Core;
using HMI.Utils;

namespace HMI.Actions
{
    public abstract class ResultWithOperandAction : ResultAction
    {
        public IValue operandValue;

        public ResultWithOperandAction(CoreStruct coreStruct)
            : base(coreStruct)

        {
        }

        public ResultWithOperandAction(String name, String type, IValue result, IValue operand)
            : base (name, type, result)
        {
            operandValue = operand;

        }


        public override void UpdateMember(CoreObject member)
        {

            base.UpdateMember(member);
            try
            {
                switch (member.Name)
                {
                    case "Operand":
                        // The result accepts any IValue, but the operand must be a CoreValue;
                        // other member types are ignored.
                        if (member is CoreValue)
                        {
                            CoreValue operandTypedValue = (CoreValue)member;
                            operandValue = operandTypedValue;
                        }
                        break;
                }
            }
            catch (System.Exception)
            {
                Trace.Debug("Error in UpdateMember() for ResultWithOperandAction");
            }

        }

        public override void EstablishVariableLink()
        {
            base.EstablishVariableLink();
            Util.EstablishVariableLink(operandValue);
        }

        protected override Boolean ConfirmExecute(CoreObject sender)
        {
            // For example, if the operand exists but IsUnreliable is true, this returns false, and
            // CommitExecute in SetValue, Multiply or Subtract is skipped.
            return base.ConfirmExecute(sender) && operandValue != null && !operandValue.IsUnreliable && operandValue.HasBeenSet;
            
        }

    }
}
