/*
 * Action that, when executed, feeds the current notifications from the global project's database
 * back into its notifier; it does nothing without a project, database or notifier.
 */
using HMI.Core;

namespace HMI.Actions
{
    public class NotificationUpdateAction : HMIAction
    {
        public const string ACTION_NAME = "NotificationUpdateAction";

        public NotificationUpdateAction(CoreStruct coreStruct) : base(coreStruct)
        {
        }

        public NotificationUpdateAction()
        {
            // Name and type are both "NotificationUpdateAction", so this action is identified by
            // that single string.
            CoreStruct coreStruct = new CoreStruct(ACTION_NAME, ACTION_NAME, null);
            this.Instantiate(coreStruct);
        }

        protected override void CommitExecute(CoreObject sender)
        {
            Projects.Project p = Utils.Global.Project;
            if (p is null) return;

            // Spoof notifier adding name changes so that it attempts
            // to update current notifications
            if (p.NotificationDB != null && p.Notifier != null)
            {
                p.Notifier.HandleCurrentNotifications(p.NotificationDB.GetCurrentNotifications());
            }
        }
    }
}
