/*
 * Base class for actions bound to a core structure. Execute stamps the call time, asks the virtual
 * ConfirmExecute chain whether to run, and only then calls the subclass's CommitExecute.
 * Subclasses extend UpdateMember and EstablishVariableLink by calling the base first and then
 * adding their own members.
 */
using System;
using HMI.Core;
using HMI.Views;
using HMI.Utils;

namespace HMI.Actions
{
    public abstract class HMIAction : CoreObjectView
    {
        public long periodInMs;
        public long lastExecutionTime;
        public IValue conditionValue;
        
        public HMIAction(CoreStruct coreStruct)
            : base(coreStruct, null)

        {
        }

        public HMIAction()
        {
        }
    
        public virtual void Execute(CoreObject sender)
        {
            // The timestamp is taken before the check, so it advances even when the action is
            // refused.
            lastExecutionTime = DateTime.Now.Ticks;
            if (ConfirmExecute(sender))
            {
                CommitExecute(sender);   
            }
        }

        protected virtual Boolean ConfirmExecute(CoreObject sender)
        {
            // With no ExecuteCondition bound, the action is always allowed; otherwise the
            // condition's current boolean decides.
            return conditionValue == null || conditionValue.ValueAsBool();

        }

        protected abstract void CommitExecute(CoreObject sender);

        public override void UpdateMember(CoreObject member)
        {

            base.UpdateMember(member);
            try
            {
                switch (member.Name)
                {
                    case "ExecuteCondition":
                        // An ExecuteCondition member that is not a CoreValue is ignored, leaving
                        // any earlier condition in place.
                        if (member is CoreValue)
                        {
                            CoreValue conditionTypedValue = (CoreValue)member;
                            conditionValue = conditionTypedValue;
                        }
                        break;
                }
             }
            catch (System.Exception)
            {
                Trace.Debug("Error in UpdateMember() for ResultWithOperandAction");
            }
        }


        public virtual void EstablishVariableLink()
        {
            Util.EstablishVariableLink(conditionValue);

        }

    }
}
