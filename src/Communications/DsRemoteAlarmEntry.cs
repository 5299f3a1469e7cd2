/*
 * Decodes one alarm record from a DataBuffer and exposes its state, value, tag and timing, keeping
 * the display mode (active, history or log) it was read in. The constructor reads fields strictly
 * in wire order, and the two flag bytes decide which optional fields are present. TimeStamp picks
 * among the active, acknowledge and return times by mode and state. AckEntry queues an
 * AlarmAckRequest on the group's target only while IsAckable holds. GetDynamicString fills message
 * placeholders from the attached dynamic data.
 */
using HMI.Requests;
using HMI.Utils;
using System;
using System.Text.RegularExpressions;

namespace HMI.Communications
{
	public class DsRemoteAlarmEntry
	{
		// structure of the various alarm related byte bitfields
		// reserved bits are reserved by the Data Sharing protocol for later & future use
		private const int BIT_UNACKSTATEINFO = 0x01;
		private const int BIT_USEINT = 0x02;
		private const int BIT_MAINTENANCE = 0x04;
		private const int BIT_INCLUDEPLCNAME = 0x08;
		private const int BIT_INCLUDEFULLUSERNAME = 0x10;
		private const int BIT_USETAGID = 0x20;
		private const int BIT_TRACKUSERNAME = 0x40;
		private const int BIT_INCLUDEID = 0x80;

		private const int BIT_DYNAMIC_DATA = 0x01;

		/// <summary>
		/// This field is set only when the second flag byte has BIT_DYNAMIC_DATA.
		/// </summary>
		DsRemoteAlarmDynamicData @dynamic;
		bool useInt;
		DateTime activeTime;
		DateTime ackTime;
		DateTime rtnTime;
		int entryType;

		public int TagId { get; private set; }
		public string TagName { get; private set; }
		public int State { get; private set; }
		public int Type { get; private set; }
		public int EntryId { get; private set; }
		public string PlcName { get; private set; }

		public float FloatValue { get; private set; }
		public int IntValue { get; private set; }

		public bool HasDynamicData { get; private set; }

		public DsRemoteAlarmGroup Group { get; private set; }

		public DateTime TimeStamp
		{
			get
			{
				// Log records carry one time, chosen by state: ALRM shows the active time and ACK
				// shows the acknowledge time. RTN shows the return time, or the ack time if no
				// return time was stored. Any other state shows the return time.
				if (entryType == DsRemoteAlarmConstants.LOG_DISP_MODE)
				{
					if (this.State == HMI.Communications.DsRemoteAlarmConstants.ALRM)
						return activeTime;
					if (this.State == HMI.Communications.DsRemoteAlarmConstants.ACK)
						return ackTime;
					if (this.State == HMI.Communications.DsRemoteAlarmConstants.RTN)
					{
						// A log RTN record decoded with the unack-state bit stores its time in
						// ackTime, leaving rtnTime at default, so this falls back to ackTime.
						if (rtnTime == default(DateTime))
							return ackTime;
					}
					return this.rtnTime;
				}
				else
				{
					// Active and history records always show their activation time.
					return activeTime;
				}
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="buff">The buffer containing the date</param>
		/// <param name="mode">Some logic relies on this mode</param>
		public DsRemoteAlarmEntry(HMI.DataHandling.DataBuffer buff, int mode, DsRemoteAlarmGroup group)
		{
			Group = group;
			entryType = mode;
			State = buff.GetByte();
			Type = buff.GetByte();

			// udpate the bitfields
			byte bitfield = buff.GetByte();
			byte bitfield2 = buff.GetByte();

			bool isUnackState = ((bitfield & BIT_UNACKSTATEINFO) != 0);
			useInt = ((bitfield & BIT_USEINT) != 0);
			bool isPlcNameIncluded = ((bitfield & BIT_INCLUDEPLCNAME) != 0);
			bool isFullUserNameIncluded = ((bitfield & BIT_INCLUDEFULLUSERNAME) != 0);
			bool isTagIdIncluded = ((bitfield & BIT_USETAGID) != 0);
			bool isUserNameIncluded = ((bitfield & BIT_TRACKUSERNAME) != 0);
			bool isEntryIdIncluded = ((bitfield & BIT_INCLUDEID) != 0);
			this.HasDynamicData = (bitfield2 & BIT_DYNAMIC_DATA) != 0;
			DateTime ts;
			// A mode outside the three display modes reads no timestamp at all.
			switch (mode)
			{

				case (DsRemoteAlarmConstants.ACTIVE_DISP_MODE):
					this.activeTime = buff.DecodeUnixTimestamp(DataHandling.ByteOrder.BigEndian);
					// In active mode the second timestamp is the return time for UNACK records,
					// and the acknowledge time otherwise.
					if (this.State == DsRemoteAlarmConstants.UNACK)
					{
						this.rtnTime = buff.DecodeUnixTimestamp(DataHandling.ByteOrder.BigEndian);
					}
					else
					{
						this.ackTime = buff.DecodeUnixTimestamp(DataHandling.ByteOrder.BigEndian);
					}
					break;
				case (DsRemoteAlarmConstants.HISTORY_DISP_MODE):
					this.activeTime = buff.DecodeUnixTimestamp(DataHandling.ByteOrder.BigEndian);
					this.ackTime = buff.DecodeUnixTimestamp(DataHandling.ByteOrder.BigEndian);
					this.rtnTime = buff.DecodeUnixTimestamp(DataHandling.ByteOrder.BigEndian);
					break;
				case (DsRemoteAlarmConstants.LOG_DISP_MODE):
					ts = buff.DecodeUnixTimestamp(DataHandling.ByteOrder.BigEndian);
					if (this.State == DsRemoteAlarmConstants.ALRM)
						this.activeTime = ts;
					else if (this.State == DsRemoteAlarmConstants.ACK)
						this.ackTime = ts;
					else if (isUnackState)
						this.ackTime = ts;
					else
						this.rtnTime = ts;
					break;
			}

			// The value is a single 4-byte field, so only one of IntValue or FloatValue is set;
			// the other stays 0.
			if (useInt)
				this.IntValue = buff.DecodeInt(DataHandling.ByteOrder.BigEndian);
			else
				this.FloatValue = buff.DecodeFloat(DataHandling.ByteOrder.BigEndian);

			if (isTagIdIncluded)
				this.TagId = buff.DecodeInt(DataHandling.ByteOrder.BigEndian);
			else
			{
				// A TagId of -1 marks records identified by TagName instead of an id.
				this.TagId = -1;
				this.TagName = Protocols.DataSharingProtocol.ReadDsStringFromBuffer(buff);
			}
			this.EntryId = (isEntryIdIncluded ? buff.DecodeInt(DataHandling.ByteOrder.BigEndian) : 0);
			// The user name is skipped rather than stored. A full name is a DS string; otherwise
			// it occupies 2 bytes.
			if (isUserNameIncluded)
			{
				if (isFullUserNameIncluded)
					Protocols.DataSharingProtocol.AdvanceBufferPastDsString(buff);
				else
					buff.Advance(2);
			}

			if (isPlcNameIncluded)
				this.PlcName = Protocols.DataSharingProtocol.ReadDsStringFromBuffer(buff);
			// Dynamic data is read last, after every optional field above.
			if (HasDynamicData)
				@dynamic = new DsRemoteAlarmDynamicData(buff);
		}
		public bool IsAckable()
		{
			// Log records are never ackable. Active and history records are ackable only in the
			// ALRM or UNACK state.
			if (entryType == DsRemoteAlarmConstants.LOG_DISP_MODE)
				return false;
			if (this.State == DsRemoteAlarmConstants.UNACK || this.State == DsRemoteAlarmConstants.ALRM)
				return true;
			return false;
		}
		public void AckEntry()
		{
			if (!IsAckable()) // In case multiple acks are sent
				return;
			// The request uses the manager's current display mode, not this entry's mode, and is
			// queued at normal priority.
			Group.Target.EnqueueRequest(new AlarmAckRequest(Group, DsRemoteAlarmGroupManager.CurrentDisplayMode, this), RequestPriority.Normal);
		}
		internal string GetDynamicString(string msg)
		{
			// Without dynamic data the message is returned unchanged, placeholders included.
			if (!HasDynamicData)
				return msg;
			return @dynamic.PopulatePatternString(msg);
		}
	}
}
