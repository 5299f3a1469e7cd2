/*
 * Declares the callbacks the alarm group manager uses to push merged display lists and alarm
 * counts, plus a flags enum that selects which counts a count listener receives.
 */
using System;
using System.Collections.Generic;

namespace HMI.Communications
{
	public interface IRemoteAlarmUpdateListener
	{
		void UpdateAvailable(List<DsRemoteAlarmDisplayItem> dispDB);
	}

	[Flags]
	public enum AlarmCountType
	{
		ACTIVE_ALL = 1,
		ACTIVE_ENABLED = 2,
		ACKABLE_ALL = 4,
		ACKABLE_ENABLED = 8
	}

	public interface IRemoteAlarmCountListener
	{
		void NotifyAlarmCountUpdate(AlarmCountType type, int count);
		AlarmCountType GetCountType();
	}
}
