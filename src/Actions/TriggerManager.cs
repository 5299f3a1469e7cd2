/*
 * Sequence manager for the project's action triggers. It builds one trigger per element of the
 * "Triggers" array through TriggerFactory. Triggers with unique names are registered, so
 * StartTriggerAction can start them by name.
 */
using HMI.Core;
using HMI.Utils;

namespace HMI.Actions
{
    public class TriggerManager : SequenceManager
    {
        public TriggerManager(CoreStruct coreStruct)
            : base(coreStruct)
        {
        }


        #region *** Core Parsing Methods
        /// <summary>
        /// Runs inside the SequenceManager constructor, before this class's constructor body.
        /// </summary>
        protected override void ParseCoreStruct(CoreStruct coreStruct)
        {
            const string method = "ParseCoreStruct()";
            mCoreStruct = coreStruct;

            CoreArray triggers = mCoreStruct.GetMember("Triggers") as CoreArray;
            if (triggers == null)
            {
                return;
            }

            // Elements the factory rejects are skipped without a message.
            foreach (CoreObject obj in triggers.elements)
            {
                DefaultActionTrigger sequenceQueueItem = TriggerFactory.CreateActionTrigger(obj as CoreStruct);
                if (sequenceQueueItem != null)
                {
                    AddItem(sequenceQueueItem);
                    // Unnamed triggers are still added and initialised with the manager, but can't
                    // be started by name.
                    if (!string.IsNullOrEmpty(sequenceQueueItem.Name))
                    {
                        // On a duplicate name the first trigger keeps the name. Later triggers
                        // with the same name run normally but are unreachable by name.
                        if (!mNamedItems.ContainsKey(sequenceQueueItem.Name))
                        {
                            mNamedItems.Add(sequenceQueueItem.Name, sequenceQueueItem);
                        }
                        else
                        {
                            string msg = string.Format("Conflicting trigger name found for trigger with name {0}", sequenceQueueItem.Name);
                            Trace.Debug(msg);
                        }
                    }
                }
            }
        }
        #endregion
    }
}
