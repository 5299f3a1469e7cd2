/*
 * Subtracts the operand from the result on execute. Like SetValue, it adds no check of its own, so
 * the result's reliability is not tested.
 */
using System;
using HMI.Core;

namespace HMI.Actions
{
    public class SubtractAction : ResultWithOperandAction
    {
        public SubtractAction(CoreStruct coreStruct)
            : base(coreStruct)

        {
        }

        public SubtractAction(String name, String type, IValue result, IValue operand)
            : base (name, type, result, operand)
        {

        }

        protected override void CommitExecute(CoreObject sender)
        {
            resultValue.Subtract (operandValue);
        }
    }
}
