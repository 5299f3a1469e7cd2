using HMI.Actions;
using HMI.Core;
using HMI.Views;

namespace HMI.Events
{
	/// <summary>
	/// Runs the periodic events of one owner (a panel or the project) on its own scheduling queue.
	/// </summary>
	public class PeriodicEventManager : SequenceManager
	{
		public PeriodicEventManager(DisplayObjectView owner) : base(owner.coreStruct) { }

		// Events are added one by one through SchedulePeriodicEvent.
		protected override void ParseCoreStruct(CoreStruct coreStruct)
		{
			mCoreStruct = coreStruct;
		}

		public void SchedulePeriodicEvent(PeriodicEvent periodicEvent)
		{
			AddItem(periodicEvent);
		}
	}
}
