/*
 * Sets the result value to false on execute. Only the inherited checks guard it: the condition
 * holds and the result is present and already set.
 */
using System;
using HMI.Core;

namespace HMI.Actions
{
    public class SetFalseAction : ResultAction
    {
        public SetFalseAction(CoreStruct coreStruct)
            : base(coreStruct)

        {
        }


        public SetFalseAction(String name, String type, IValue result)
            : base (name, type, result)
        {
        }

        protected override void CommitExecute(CoreObject sender)
        {
            resultValue.SetFalse();
        }

    }
}
