/*
 * Builds a write request from an action. A ResultAction supplies ValueToWrite from its
 * resultValue, cast to CoreValue. Any other action writes the variable's current Value. The base
 * constructor receives null first.
 */
using System;
using HMI.Actions;
using HMI.Communications;
using HMI.Core;
using HMI.Events;
using HMI.DataHandling;
using HMI.Variables;


namespace HMI.Requests
{
    public class ActionWriteRequest : WriteRequest
    {
        public HMIAction Action { get; set; }
        public CoreObject Sender { get; set; }

        public ActionWriteRequest(RemoteVariable variable, HMIAction action, CoreObject sender) : base(variable, null)
        {
            Action = action;
            Sender = sender;
            if (action is ResultAction)
            {
                ResultAction resultAction = action as ResultAction;
                ValueToWrite = (CoreValue)resultAction.resultValue;
            }
            else
            {
                ValueToWrite = variable.Value;
            }
        }
    }
}
