/*
 * Multiplies the result value by the operand on execute. It runs only when the condition holds,
 * both values are set and the operand is reliable; the check added here also requires the result
 * to be reliable.
 */
using System;
using HMI.Core;

namespace HMI.Actions
{
    public class MultiplyAction : ResultWithOperandAction
    {
        public MultiplyAction(CoreStruct coreStruct)
            : base(coreStruct)

        {
        }

        public MultiplyAction(String name, String type, IValue result, IValue operand)
            : base (name, type, result, operand)
        {

        }

        protected override Boolean ConfirmExecute(CoreObject sender)
        {
            return base.ConfirmExecute(sender) && !resultValue.IsUnreliable;

        }

        protected override void CommitExecute(CoreObject sender)
        {
            resultValue.Multiply(operandValue);
        }
    }
}
