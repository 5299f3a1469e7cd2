/*
 * Callbacks for showing a named panel with a transition and ease type, and for a notification
 * text.
 */
using HMI.Utils;
using HMI.Projects;

namespace HMI.Projects
{
    public interface IProjectListener
    {
        void OnShowPanel(string panelName, Transition transition, EaseType easeType);
        void OnNotification(string notification);
    }
}
