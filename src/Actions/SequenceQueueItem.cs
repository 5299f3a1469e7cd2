/*
 * Base schedulable item for the sequence managers. It turns its struct's Actions and
 * OnFinishActions arrays into HMIAction lists. It runs the Actions when the scheduler calls
 * Execute, then lets subclasses reschedule in RetriggerIfNeeded. NotifyManager hands the item back
 * to its manager's queue, now or at a given time. Init subscribes to struct member changes, so
 * later edits rebuild the lists or the name. Terminate removes that subscription.
 */
using System;
using System.Collections.Generic;
using System.Timers;

using HMI.Core;
using HMI.Utils;

namespace HMI.Actions
{
	/// <summary>
	/// Init must run before member changes are observed, and Terminate should be paired with it to
	/// drop the event subscription.
	/// </summary>
	public class SequenceQueueItem
	{
		public const string PROP_NAME = "Name";
		public const string PROP_ACTIONS = "Actions";
        public const string PROP_ONFINISH_ACTIONS = "OnFinishActions";
		
		protected CoreStruct mCoreStruct;


        public SequenceManager Manager { get; set; }

		/// <summary>
		/// Both lists are locked during every rebuild and run, so execution never sees a list that
		/// is half rebuilt.
		/// </summary>
		protected List<HMIAction> mActions = new List<HMIAction>();
        protected List<HMIAction> mOnFinishActions = new List<HMIAction>();
        /// <summary>
        /// Defaults to true, so a plain item runs its actions on every Execute.
        /// </summary>
        protected bool mExecuteCondition = true;
        public string Name { get; private set; }
		
		public SequenceQueueItem(CoreStruct coreStruct)
		{
			mCoreStruct = coreStruct;
			// Calls the virtual OnMemberUpdate from the constructor. Subclass overrides therefore
			// run before the subclass constructor bodies, but after their field initializers.
			InitializeAllMembers();
		}

		/// <summary>
		/// Leaves the struct null. The caller must assign mCoreStruct before Init or any list
		/// rebuild.
		/// </summary>
		public SequenceQueueItem()
		{
		}
		
		#region *** Core Parsing Methods
		
		/// <summary>
		/// Recreates every action from the struct, so actions added directly to the list are lost
		/// on the next rebuild.
		/// </summary>
		private void RebuildActionList()
		{
			lock (mActions)
			{
				mActions.Clear();
				CoreArray actions = mCoreStruct.GetMember(PROP_ACTIONS) as CoreArray;
				// A missing or non-array Actions member leaves the list empty.
				if (actions == null) {return;}
		
				foreach (CoreObject actionObj in actions.elements)
				{
					CoreStruct actionStruct = actionObj as CoreStruct;
					if (actionStruct != null)
					{
						HMIAction action = ActionFactory.CreateActionView(actionStruct);
						if (action != null)
						{
							mActions.Add(action);
						}
					}
				}
			}
		}

        private void RebuildCallbackList()
        {
            lock (mOnFinishActions)
            {
                mOnFinishActions.Clear();
                CoreArray actions = mCoreStruct.GetMember(PROP_ONFINISH_ACTIONS) as CoreArray;
                if (actions == null) { return; }

                foreach (CoreObject actionObj in actions.elements)
                {
                    CoreStruct actionStruct = actionObj as CoreStruct;
                    if (actionStruct != null)
                    {
                        HMIAction action = ActionFactory.CreateActionView(actionStruct);
                        if (action != null)
                        {
                            mOnFinishActions.Add(action);
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Feeds each existing member through OnMemberUpdate, which fills the name and both action
		/// lists from the struct.
		/// </summary>
		public virtual void InitializeAllMembers()
		{
			if (mCoreStruct != null)
			{
				foreach (KeyValuePair<string, CoreObject> entry in mCoreStruct.Members)
				{
					CoreObject member = entry.Value;
					OnMemberUpdate(member);
				}
			}
		}
		#endregion

		/// <summary>
		/// Appends to the struct's array only. The running list picks the action up on the next
		/// rebuild, for example through a member change event or Init.
		/// </summary>
		public void AddActionToEventQueueItem(HMIAction action)
		{
			CoreArray actions = mCoreStruct.GetMember(PROP_ACTIONS) as CoreArray;
			if (actions == null)
			{
				return;
			}
			
			actions.AppendElement(action.coreStruct);
		}
		
		public virtual bool ExecuteCondition
		{
			get
			{
				return mExecuteCondition;
			}
			protected set
			{
				mExecuteCondition = value;
			}
		}
		
		/// <summary>
		/// The retrigger step runs even when the condition blocks the actions, so periodic or
		/// animation items keep their schedule.
		/// </summary>
		public virtual void Execute()
		{
            if (ExecuteCondition) { CommitExecute(); }
            RetriggerIfNeeded();
		}
        protected virtual void RetriggerIfNeeded() { }

		// Call this when item wants to trigger now
		public void NotifyManager()
		{
			// Without a manager the request is dropped. The manager also drops it while it is not
			// active.
			if (Manager == null) {return;}
			Manager.NotifyItem(this);
		}

		// Call this when an item wants to trigger manager at some future time
		public void NotifyManager(DateTime schedule)
		{
			if (Manager == null) {return;}
			Manager.NotifyItem(this, schedule);
		}


		/// <summary>
		/// Links the variables its actions read and write, once the project's variables exist.
		/// </summary>
		public void EstablishVariableLinks()
		{
			lock (mActions)
			{
				foreach (HMIAction action in mActions)
					action.EstablishVariableLink();
			}
			lock (mOnFinishActions)
			{
				foreach (HMIAction action in mOnFinishActions)
					action.EstablishVariableLink();
			}
		}

		/// <summary>
		/// Every action receives the item's own struct as its sender.
		/// </summary>
		protected virtual void CommitExecute()
		{
			lock(mActions)
			{
				foreach(HMIAction action in mActions)
				{
                    action.Execute(mCoreStruct);
				}
			}
		}

        /// <summary>
        /// Runs the on-finish actions, which SEAnimation calls once its animation completes.
        /// </summary>
        public virtual void ExecuteCallback()
        {
			lock(mOnFinishActions)
			{
				foreach(HMIAction action in mOnFinishActions)
				{
                    action.Execute(mCoreStruct);
				}
			}
        }
		
		/// <summary>
		/// Member names not listed here are left to subclass overrides.
		/// </summary>
		protected virtual void OnMemberUpdate (CoreObject obj)
		{
			switch (obj.Name)
			{
				case PROP_ACTIONS:
					if (obj is CoreArray)
					{
						RebuildActionList();
					}
					break;

                case PROP_ONFINISH_ACTIONS:
					if (obj is CoreArray)
					{
						RebuildCallbackList();
					}
					break;
				case PROP_NAME:
					if (obj is CoreValue)
					{
						Name = ((CoreValue)obj).ValueAsString();
					}
					break;
			}
		}

		/// <summary>
		/// Handles the struct's MemberChanged event, ignoring senders that aren't CoreObjects.
		/// </summary>
		void EventQueueItemMemberChangedDelegate (object sender, EventArgs e)
		{
			CoreObject obj = sender as CoreObject;
			if (obj != null)
			{
				OnMemberUpdate(obj);
			}
		}


		/// <summary>
		/// Only the main action list is rebuilt here. The on-finish list keeps what
		/// InitializeAllMembers or a later member change built.
		/// </summary>
		public virtual void Init()
		{
			RebuildActionList();
            mCoreStruct.MemberChanged += EventQueueItemMemberChangedDelegate;
		}

		/// <summary>
		/// Removes the handler added by Init, so the item stops reacting to struct edits after the
		/// manager stops.
		/// </summary>
		public virtual void Terminate ()
		{
            mCoreStruct.MemberChanged -= EventQueueItemMemberChangedDelegate;
		}
	}
}
