/*
 * Action that evaluates a stored Expression when executed and discards the result. The expression
 * comes from the struct's "Expression" member and is re-read whenever that member is updated.
 */
using System;
using HMI.Core;
using HMI.Expressions;

namespace HMI.Actions
{
    public class ExecuteExpressionAction : HMIAction
    {
        public const string ACTION_NAME = "ExecuteExpression";
        public const string ACTION_TYPE = "Action";
        public const string MEMBER_EXPRESSION = "Expression";
        protected Expression mExpression = null;

        public ExecuteExpressionAction(CoreStruct coreStruct) : base(coreStruct)
        {
            mExpression = coreStruct.GetMember(MEMBER_EXPRESSION) as Expression;
        }

        /// <summary>
        /// Builds its own struct in code. The expression is renamed to "Expression" so that
        /// GetMember and the UpdateMember switch can find it, while cvr is added under its existing
        /// name. mExpression is not assigned here; it is set only through UpdateMember.
        /// </summary>
        public ExecuteExpressionAction(Expression expresion, CoreValueRef cvr)
        {
            CoreStruct coreStruct = new CoreStruct(ACTION_NAME, ACTION_TYPE, null);

            expresion.Name = MEMBER_EXPRESSION;


            coreStruct.AddMember(expresion);
            coreStruct.AddMember(cvr);
            this.Instantiate(coreStruct);
        }

        public override void UpdateMember(CoreObject member)
        {
            base.UpdateMember(member);

            switch (member.Name)
            {
                case MEMBER_EXPRESSION:
                    mExpression = coreStruct.GetMember(MEMBER_EXPRESSION) as Expression;
                    break;
            }
        }

        protected override void CommitExecute(CoreObject sender)
        {
            // Case expression and set property exist
            if (mExpression != null)
            {
                mExpression.EvaluateExpression();
            }
        }
    }
}
