/*
 * Trigger that re-queues itself on a fixed interval. Init reads the period and schedules the first
 * run one period after start. After every run, RetriggerIfNeeded schedules the next run one period
 * after that moment. Changes to the PeriodInMs member update the interval, and the new value
 * applies from the next scheduling onward.
 */
using System;

using HMI.Core;
using HMI.Utils;

namespace HMI.Actions
{
	public class PeriodicTrigger : DefaultActionTrigger, IDisposable
	{
		public const string TRIGGER_NAME = "Periodic";
		public const string MEMBER_PERIOD = "PeriodInMs";
		
        public long PeriodInMs { get { return mPeriod; } }
        /// <summary>
        /// Stays at 1000 ms unless a PeriodInMs member holding an IValue is found.
        /// </summary>
        private long mPeriod = 1000;
		
		public PeriodicTrigger(long periodInMs) : base(TRIGGER_NAME)
		{
			mCoreStruct.AddMember(new CoreValueLong(MEMBER_PERIOD, periodInMs));
		}
        public PeriodicTrigger(CoreStruct coreStruct) : base(coreStruct) { }

        public override void Init()
        {
            base.Init();
			// Re-reads the period from the struct, because the long-based constructor adds the
			// member without updating mPeriod.
			UpdatePeriod(null);
            NotifyManager(DateTime.Now.AddMilliseconds(PeriodInMs));
        }
        /// <summary>
        /// The next run is timed from the end of this run, so the gap between runs is the period
        /// plus the time spent executing. For example, with 1000 ms and a 20 ms run, runs start
        /// about 1020 ms apart.
        /// </summary>
        protected override void RetriggerIfNeeded()
        {
            base.RetriggerIfNeeded();
            NotifyManager(DateTime.Now.AddMilliseconds(PeriodInMs));
        }


        protected override void OnMemberUpdate(CoreObject obj)
        {
            base.OnMemberUpdate(obj);

            switch (obj.Name)
            {
                case MEMBER_PERIOD:
                    UpdatePeriod(obj);
                    break;
            }
        }

        private void UpdatePeriod(CoreObject obj)
        {
            // A null argument means the caller wants the current value fetched from the struct.
            if (obj == null)
            {
                obj = mCoreStruct.GetMember(MEMBER_PERIOD);
            }

            IValue val = obj as IValue;
            if (val != null)
            {
                mPeriod = val.ValueAsLong();
            }
        }

		#region *** IDisposable
		public void Dispose ()
		{
		}
		#endregion
	}
}
