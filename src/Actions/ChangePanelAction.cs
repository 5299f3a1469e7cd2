/*
 * Switches the project to a named panel, using the transition and easing read from the action's
 * struct members.
 */
using System;
using HMI.Core;
using HMI.Utils;

namespace HMI.Actions
{
	public class ChangePanelAction : HMIAction
	{
        /// <summary>
        /// All three fields are filled by UpdateMember. A member that is missing or isn't a
        /// CoreValue leaves the field at its previous value.
        /// </summary>
        public String panelName;
        public Transition transition;
        public EaseType ease;

        public ChangePanelAction(CoreStruct coreStruct)
			: base(coreStruct)
		{
		}	

		#region *** CoreStruct Interface Methods
		
		public override void UpdateMember(CoreObject member)
		{
			base.UpdateMember(member);
			// If reading or parsing a member fails, the exception is only logged, and the affected
			// field keeps whatever it held before.
			try
			{
				switch(member.Name)
				{
					case "PanelName":
						if (member is CoreValue)
                        {
							CoreValue panelNameValue = (CoreValue)member;
                            panelName = panelNameValue.ValueAsString();
						}
						break;

                    case "Transition":
						if (member is CoreValue)
                        {
							string transition = ((CoreValue)member).ValueAsString();
                            this.transition = Enums.ParseTransition(transition);
						}
						break;

                    case "Easing":
						if (member is CoreValue)
                        {
							string ease = ((CoreValue)member).ValueAsString();
                            this.ease = Enums.ParseEaseType(ease);
						}
						break;
				}
			}
			catch (Exception e)
			{
				Trace.Debug("Error in UpdateMember() for ChangePanelAction");
			}
		}
        #endregion

        /// <summary>
        /// Shows the panel using the last cached name, transition and easing.
        /// </summary>
        protected override void CommitExecute(CoreObject sender)
        {
            Global.Project.ShowPanel(panelName, transition, ease);
        }
    }
}
