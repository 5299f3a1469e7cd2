using HMI.Actions;
using HMI.Core;

namespace HMI.Events
{
	/// <summary>
	/// A PeriodicEvent struct of an Events array: runs its Actions every PeriodInMs while its
	/// owner's PeriodicEventManager runs. It is scheduled as a periodic trigger is.
	/// </summary>
	public class PeriodicEvent : PeriodicTrigger
	{
		public PeriodicEvent(CoreStruct coreStruct) : base(coreStruct) { }
	}
}
