using System;
using System.Collections.Generic;

using HMI.Core;
using HMI.Utils;

namespace HMI.Actions
{
	/// <summary>
	/// Owns a set of queue items and one scheduling thread. Subclasses fill the items from their
	/// core struct.
	/// </summary>
	public abstract class SequenceManager
	{
		protected bool mIsActive = false;
		protected CoreStruct mCoreStruct;
		
		// Must override this method
		protected abstract void ParseCoreStruct(CoreStruct coreStruct);
		
		protected SequenceQueue mSchedulingQueue = new SequenceQueue();
		protected List<SequenceQueueItem> mItems = new List<SequenceQueueItem>();
        protected Dictionary<string, SequenceQueueItem> mNamedItems = new Dictionary<string, SequenceQueueItem>();

		
		public SequenceManager(CoreStruct coreStruct)
		{
			// Called from the base constructor, before any subclass constructor body has run.
			// Overrides can rely only on fields that have initializers.
			ParseCoreStruct(coreStruct);
		}
		

		public void AddItem(SequenceQueueItem item)
		{
			item.Manager = this;
			mItems.Add(item);
		}
		
		public List<SequenceQueueItem> Items
		{
			get {return mItems; }
			private set {mItems = value;}
		}

		public void EstablishVariableLinks()
		{
			foreach (SequenceQueueItem item in mItems)
				item.EstablishVariableLinks();
		}
		
		// notify this item at the given time
		// Called by SequenceQueueItem
		internal void NotifyItem(SequenceQueueItem item, DateTime schedule)
		{
			// Requests made before Start or after Stop are dropped, not kept for later.
			if (!mIsActive){ return; }
			mSchedulingQueue.QueueItem(item, schedule);
		}
		
		internal void NotifyItem(SequenceQueueItem item)
		{
			if (!mIsActive){ return; }
			mSchedulingQueue.QueueItem(item, DateTime.Now);
		}

        /// <summary>
        /// Names are matched with the default case-sensitive string comparison. Returns false when
        /// no item has the name, so the caller can try another manager.
        /// </summary>
        internal bool NotifyItemNamed(string itemName)
        {
            return NotifyItemNamed(itemName, DateTime.Now);
        }

        internal bool NotifyItemNamed(string itemName, DateTime schedule)
        {
            if (mNamedItems.ContainsKey(itemName))
            {
                mNamedItems[itemName].NotifyManager(schedule);
                return true;
            }
            else
            {
                return false;
            }
        }
		
		// Tell manager to start all queued items and enable scheduling new events
		public void Start()
		{
			// Set before items init, so items that schedule themselves in Init are accepted.
			mIsActive = true;
			mSchedulingQueue.Start();
			
			// Init all items
			foreach (SequenceQueueItem item in mItems)
			{
				item.Init();
			}
		}
		
		// Conversely, call this when you want the SequenceManager to not kick off
		// any more of its items. Any items currently running will not be stopped.
		public void Stop()
		{
			mIsActive = false;
			
			// Terminate all items
			foreach (SequenceQueueItem item in mItems)
			{
				// Items detach first. The queue's Stop does not wait, so an Execute already in
				// progress may still finish.
				item.Terminate();
			}

			mSchedulingQueue.Stop();

            
		}

	}
}
