/*
 * Copies the operand into the result on execute. Unlike Multiply, it requires only the operand to
 * be reliable, not the result itself.
 */
using System;
using HMI.Core;

namespace HMI.Actions
{
    public class SetValueAction : ResultWithOperandAction
    {
        public SetValueAction(CoreStruct coreStruct)
            : base(coreStruct)

        {
        }

        public SetValueAction(String name, String type, IValue result, IValue operand)
            : base (name, type, result, operand)
        {

        }

        protected override void CommitExecute(CoreObject sender)
        {
            resultValue.SetValue(operandValue);
        }
    }
}
