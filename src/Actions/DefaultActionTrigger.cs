/*
 * Trigger whose struct has the Type "Trigger" and the Name "Default". On its own it only runs its
 * actions when someone notifies its manager.
 */
using HMI.Core;

namespace HMI.Actions
{
	public class DefaultActionTrigger : SequenceQueueItem
	{
		public const string TRIGGER_NAME = "Default";
        public const string TRIGGER_TYPE = "Trigger";
		
		public DefaultActionTrigger (CoreStruct coreStruct)
			: base(coreStruct) 
		{
		}

        /// <summary>
        /// Builds its own struct with an empty Actions array. It uses the parameterless base
        /// constructor, so InitializeAllMembers does not run here.
        /// </summary>
        public DefaultActionTrigger(string name)
        {
            mCoreStruct = new CoreStruct(name, TRIGGER_TYPE);
            mCoreStruct.AddMember(new CoreArray(PROP_ACTIONS));
        }
	}
}
