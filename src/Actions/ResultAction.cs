/*
 * Base for actions that write to a single result value. It binds the member named Result and links
 * it after the condition in EstablishVariableLink. It also adds to ConfirmExecute the rule that
 * the result must exist and have been set before any subclass's CommitExecute runs.
 */
using System;
using HMI.Core;
using HMI.Utils;

namespace HMI.Actions
{
    public abstract class ResultAction : HMIAction
    {
        public IValue resultValue;

        public ResultAction(CoreStruct coreStruct)
            : base(coreStruct)

        {
        }

        /// <summary>
        /// Binds the result directly rather than through UpdateMember.
        /// </summary>
        public ResultAction(String name, String type, IValue result) : base (null)
        {
            resultValue = result;
        }


        public override void UpdateMember(CoreObject member)
        {
            base.UpdateMember(member);
            try
            {
                switch (member.Name)
                {
                    case "Result":
                        // Only members implementing IValue are accepted; any other type leaves
                        // resultValue unchanged.
                        if (member is IValue)
                        {
                            IValue resultTypedValue = (IValue)member;
                            resultValue = resultTypedValue;
                        }
                        break;
                }
            }
            catch (System.Exception)
            {
                Trace.Debug("Error in UpdateMember() for ResultAction");
            }

        }

        public override void EstablishVariableLink()
        {
            base.EstablishVariableLink();
            Util.EstablishVariableLink(resultValue);
        }

        protected override Boolean ConfirmExecute(CoreObject sender)
        {
            // The conditions are combined left to right, so a false execute condition or a null
            // result stops evaluation before HasBeenSet is read.
            return base.ConfirmExecute(sender) && resultValue != null && resultValue.HasBeenSet;
        }
    }
}
