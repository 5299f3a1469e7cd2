/*
 * Toggles the result value on execute, once the inherited checks pass and the result is not marked
 * unreliable.
 */
using System;
using HMI.Core;

namespace HMI.Actions
{
    public class ToggleAction : ResultAction
    {
        public ToggleAction(CoreStruct coreStruct)
            : base(coreStruct)

        {
        }

        public ToggleAction(String name, String type, IValue result)
            : base (name, type, result)
        {
        }

        protected override Boolean ConfirmExecute(CoreObject sender)
        {
            // As in IncrementAction, the base checks have already made sure resultValue is
            // non-null before IsUnreliable is read.
            return base.ConfirmExecute(sender) && !resultValue.IsUnreliable;
 
        }

        protected override void CommitExecute(CoreObject sender)
        {
            resultValue.Toggle();
        }


    }
}
