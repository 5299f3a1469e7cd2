/*
 * Increments the result value on execute. It adds one check to the inherited ones: the result must
 * not be marked unreliable.
 */
using System;
using HMI.Core;

namespace HMI.Actions
{
    public class IncrementAction : ResultAction
    {
        public IncrementAction(CoreStruct coreStruct)
            : base(coreStruct)

        {
        }

        public IncrementAction(String name, String type, IValue result)
            : base (name, type, result)
        {
        }

        protected override Boolean ConfirmExecute(CoreObject sender)
        {
            // The base check runs first and short-circuits, so resultValue is known to be non-null
            // before IsUnreliable is read.
            return base.ConfirmExecute(sender) && !resultValue.IsUnreliable;
            
        }


        protected override void CommitExecute(CoreObject sender)
        {
            resultValue.Increment();
        }

    }
}
