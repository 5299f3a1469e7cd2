using System;
using System.Collections.Generic;
using System.Threading;

using HMI.Utils;

namespace HMI.Actions
{
	/// <summary>
	/// Time-ordered queue of items that run one at a time on a single background thread.
	/// </summary>
	public class SequenceQueue
	{
		PriorityQueue<DateTime, SequenceQueueItem> mSchedulingQueue;
		Thread mSchedulerThread;
		ThreadControl mControl;
		
		ManualResetEvent mStopExecution = new ManualResetEvent(false);

		public SequenceQueue()
		{
            mSchedulingQueue = new PriorityQueue<DateTime, SequenceQueueItem>(false);
		}


		void SchedulerLoop(ThreadControl control)
		{
			int waitTime;
			while(control.IsRunning)
			{
				// Reset before reading the queue head, so a QueueItem call after this point still
				// cuts the wait short.
				mStopExecution.Reset(); // stop waiting


				// Items due within 10 ms run at once. With an empty queue the wait is 5000 ms,
				// unless QueueItem wakes it sooner.
				while((waitTime = GetMsToNextExecute()) > 10)
				{
                    //wait until next execute
					mStopExecution.WaitOne(waitTime); // This is blocking...but we can inturrupt it
                    if (!control.IsRunning) { return; }
				}


				PriorityNode<DateTime, SequenceQueueItem> node = mSchedulingQueue.Dequeue();
                if (node != null) // Will be null during initial frames of execution occasionally
                {
                    // Items execute on this thread, so a slow Execute delays everything queued
                    // behind it.
                    node.Value.Execute();
                }
			}
		}

		int GetMsToNextExecute()
		{
			PriorityNode<DateTime, SequenceQueueItem> nextNode = mSchedulingQueue.Peek();
			if (nextNode == null) {return 5000;}
			// The result is negative when the head is overdue, which ends the wait at once.
			return (int)(nextNode.Key - DateTime.Now).TotalMilliseconds;
		}
		
		// call from other thread
		public void QueueItem(SequenceQueueItem item, DateTime executeTime)
		{
			mSchedulingQueue.Enqueue(executeTime, item);
			
			mStopExecution.Set(); //notify running thread
		}
		
		public void QueueItem(SequenceQueueItem item)
		{
			QueueItem(item, DateTime.Now);
		}
		
		public void Start()
		{	
			// Does nothing while a thread exists. After Stop, a new control and a new thread are
			// created.
			if (mControl == null)
			{
				var temp = new ThreadControl();
				// Each thread captures its own control, so an old thread still sees false after a
				// restart replaces mControl.
				mSchedulerThread = new Thread(() => SchedulerLoop(temp));
                mControl = temp;

				mSchedulerThread.Start();
			}
		}
		
		// This function does not block until the thread is terminated
		public void Stop()
		{
			if (mControl != null)
            {
				mControl.IsRunning = false;

                // Wakes the loop from its wait so it sees IsRunning is false.
                mStopExecution.Set();
                mSchedulingQueue.Clear();
                mControl = null;
                mSchedulerThread = null;
			}
		}
		
		
		// Seemingly necessary to supply thread safe bool state that can be seen across threads
		// on single CPU Android
		private class ThreadControl
		{
			public volatile bool IsRunning = true;
		}
	}
}
