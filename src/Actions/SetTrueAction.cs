/*
 * Sets the result value to true on execute, under the inherited checks that the condition holds
 * and the result exists and is set.
 */
using System;
using HMI.Core;

namespace HMI.Actions
{
    public class SetTrueAction : ResultAction
    {
        public SetTrueAction(CoreStruct coreStruct)
            : base(coreStruct)

        {
        }

        public SetTrueAction(String name, String type, IValue result)
            : base (name, type, result)
        {
        }

        protected override void CommitExecute(CoreObject sender)
        {
            resultValue.SetTrue();
        }

    }
}
