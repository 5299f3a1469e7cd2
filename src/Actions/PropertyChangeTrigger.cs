/*
 * Trigger that runs its actions whenever a watched reference value changes. It subscribes to the
 * WatchProperty member's Changed event and queues an immediate run on each change.
 */
using System;

using HMI.Core;
using HMI.Actions;

namespace HMI.Actions
{
	public class PropertyChangeTrigger : DefaultActionTrigger, IDisposable
	{
		public const string TRIGGER_NAME = "PropertyChange";

        protected CoreValueRef watchProperty;


		public PropertyChangeTrigger (CoreStruct coreStruct)
			: base(coreStruct) 
		{
            // WatchProperty must be present and must be a CoreValueRef. Otherwise the cast yields
            // null and the subscription on the next line throws.
            watchProperty = coreStruct.GetMemberValue("WatchProperty") as CoreValueRef;
            watchProperty.Changed += WatchPropertyChangedHandler;
		}
		
		#region *** SequenceQueueItem Overrides		
		protected void WatchPropertyChangedHandler(object sender, EventArgs e)
		{
            NotifyManager();
		}
		
		/// <summary>
		/// Queues one run right away at start, in addition to the runs caused by later changes.
		/// </summary>
		public override void Init ()
		{
            NotifyManager();
		}
		#endregion
		
		#region *** IDisposable
		/// <summary>
		/// Unsubscribes from the watched value unless that value already reports it has been
		/// disposed.
		/// </summary>
		public void Dispose ()
		{
            if (!watchProperty._disposed)
                watchProperty.Changed -= WatchPropertyChangedHandler;
		}
		#endregion
	}
}
