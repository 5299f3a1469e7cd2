/*
 * Action that evaluates its Expression and, if the result is non-null, passes the expression to
 * the referenced property through SetValue. Both members are read from the struct at construction.
 * They are read again in UpdateMember when a member named "Expression" or "SetProperty" changes.
 */
using HMI.Core;
using HMI.Expressions;
using System;
using System.Linq;

namespace HMI.Actions
{
    public class SetPropertyAction : HMIAction
    {
        public const string ACTION_NAME = "SetProperty";
        public const string ACTION_TYPE = "Action"; // allows separating SetPropertyActions from RemoteSetPropertyActions
        public const string MEMBER_EXPRESSION = "Expression";
        public const string MEMBER_SETPROPERTY = "SetProperty";
        protected CoreValueRef mSetProperty = null;
        protected Expression mExpression = null;

        public SetPropertyAction(CoreStruct coreStruct) : base(coreStruct)
        {
            mExpression = coreStruct.GetMember(MEMBER_EXPRESSION) as Expression;
            mSetProperty = coreStruct.GetMember(MEMBER_SETPROPERTY) as CoreValueRef;
        }

        public SetPropertyAction(Expression expresion, CoreValueRef cvr)
        {
            CoreStruct coreStruct = new CoreStruct(ACTION_NAME, ACTION_TYPE, null);

            // Renaming both members is what lets GetMember and the UpdateMember switch find them
            // under the constant names.
            expresion.Name = MEMBER_EXPRESSION;
            cvr.Name = MEMBER_SETPROPERTY;

            coreStruct.AddMember(expresion);
            coreStruct.AddMember(cvr);
            this.Instantiate(coreStruct);
        }

        public override void UpdateMember(CoreObject member)
        {
            // The base update runs first. The switch then fetches the member again from coreStruct
            // by name rather than using the member argument.
            base.UpdateMember(member);

            switch (member.Name)
            {
                case MEMBER_EXPRESSION:
                    mExpression = coreStruct.GetMember(MEMBER_EXPRESSION) as Expression;
                    break;
                case MEMBER_SETPROPERTY:
                    mSetProperty = coreStruct.GetMember(MEMBER_SETPROPERTY) as CoreValueRef;
                    break;
            }
        }

        protected override void CommitExecute(CoreObject sender)
        {
            // Case expression and set property exist
            if (mExpression != null && mSetProperty != null)
            {
                // Validity check - a non valid expression evaluates to null
                if (mExpression.EvaluateExpression() != null)
                {
                    // The evaluated value is used only for the null test; SetValue receives the
                    // Expression object itself.
                    mSetProperty.SetValue(mExpression);
                }
            }
        }
    }
}
