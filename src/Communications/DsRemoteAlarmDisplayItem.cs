/*
 * Wraps a DsRemoteAlarmEntry for display with caller-supplied state and message text. It copies
 * the entry's timestamp so items sort chronologically and Date shows that time locally.
 * Acknowledgement and ackability are delegated to the entry.
 */
using HMI.Requests;
using HMI.Utils;
using System;

namespace HMI.Communications
{
	public class DsRemoteAlarmDisplayItem : IComparable<DsRemoteAlarmDisplayItem>
	{
		DateTime timestamp;

		public string Date
		{
			get
			{
				return timestamp.ToLocalTime().ToString("yyyy/MM/dd HH:mm:ss");
			}
		}

		public string State
		{
			get; private set;
		}
		public string Message
		{
			get; private set;
		}

		public bool OperationInProgress { get; set; }
		public bool IsAckable
		{
			get { return Entry.IsAckable(); }
		}
		public DsRemoteAlarmEntry Entry
		{
			get;
			private set;
		}

		public DsRemoteAlarmDisplayItem(string state, string message, DsRemoteAlarmEntry entry)
		{
			timestamp = entry.TimeStamp;
			State = state;
			Message = message;
			Entry = entry;
		}

		#region IComparable<DsRemoteAlarmDisplayItem> Members

		public int CompareTo(DsRemoteAlarmDisplayItem other)
		{
			// Orders ascending, so earlier timestamps compare lower. A null other throws.
			return timestamp.CompareTo(other.timestamp);
		}

		#endregion

		public void AckAlarm()
		{
			Entry.AckEntry();
		}
	}
}
