/*
 * Turns a parsed action description into the matching HMIAction subclass. It picks the class first
 * by the struct's Type and, when the Type is the generic "Action", by its Name. A description it
 * doesn't recognise yields null. SequenceQueueItem skips a null result when it builds its action
 * lists, so unknown actions are dropped there without an error.
 */
using System;

using HMI.Core;

namespace HMI.Actions
{
	public class ActionFactory
	{
		public static HMIAction CreateActionView (CoreStruct actionObj)
		{
			string type = actionObj.Type;
			// Matching is exact and case-sensitive. For example, "ToggleAction" yields a
			// ToggleAction, but "toggleAction" falls through to null.
			switch (type)
			{
                case "ChangePanelAction":
					return new ChangePanelAction(actionObj);
				case "CloseProjectAction":
					return new CloseProjectAction(actionObj);
				case "IncrementAction":
					return new IncrementAction(actionObj);
				case "DecrementAction":
					return new DecrementAction(actionObj);
                case "AddAction":
					return new AddAction(actionObj);
				case "MultiplyAction":
                    return new MultiplyAction(actionObj);
				case "SubtractAction":
					return new SubtractAction(actionObj);
                case "SetValueAction":
					return new SetValueAction(actionObj);
				case "SetTrueAction":
					return new SetTrueAction(actionObj);
				case "SetFalseAction":
					return new SetFalseAction(actionObj);
                case "ToggleAction":
					return new ToggleAction(actionObj);
                case "EditValueWithKeyboardAction":
					return new EditValueWithKeyboardAction(actionObj);
                case "SetRandomValueAction":
					return new SetRandomValueAction(actionObj);
                case "NotificationUpdateAction":
					return new NotificationUpdateAction(actionObj);
				// Generic actions carry their kind in Name rather than Type. A name that isn't
				// listed breaks out of the outer switch and reaches the null return.
				case "Action":
					string name = actionObj.Name;
					switch (name)
					{
						case "SetProperty":
							return new SetPropertyAction(actionObj);
						case StartAnimationAction.ACTION_NAME:
							return new StartAnimationAction(actionObj);
						case SetAnimationFrameValueAction.ACTION_NAME:
							return new SetAnimationFrameValueAction(actionObj);
						case StartTriggerAction.ACTION_NAME:
							return new StartTriggerAction(actionObj);
						case "ExecuteExpression":
							return new ExecuteExpressionAction(actionObj);
					}
					break;
					
				default:
					break;
			}
			
			// Reached for an unknown Type or for a generic "Action" with an unknown Name.
			return null;
		}
	}
}
