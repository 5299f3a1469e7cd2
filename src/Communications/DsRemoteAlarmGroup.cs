/*
 * Keeps the client-side copy of one remote alarm group served by a data-sharing device. It holds a
 * list of alarm entries for each display mode, a cache of display items rebuilt lazily from those
 * entries, and a table of tags keyed by id. DsRemoteAlarmGroupManager drives it in a fixed order:
 * Initialize, SetTypeMessages and SetStateMessages, AddTag for each tag, then InitializeComplete,
 * after which UpdateAlarmBuffer applies incremental changes. Each mode's entry list also serves as
 * the lock for that mode's display cache and dirty flag. Changes are reported through static
 * manager calls, and control actions are enqueued as requests on Target.
 */
using System;
using System.Collections.Generic;
using HMI.DataHandling;
using HMI.Devices;
using HMI.Requests;
using HMI.Utils;

namespace HMI.Communications
{
	public class DsRemoteAlarmGroup : IComparable<DsRemoteAlarmGroup>
	{
		//
		// General fields
		//
		List<DsRemoteAlarmEntry>[] alarmDBs = new List<DsRemoteAlarmEntry>[DsRemoteAlarmConstants.NUMBER_OF_DISP_MODES];
		/// <summary>
		/// displayDBs[m] caches the display items built from alarmDBs[m], and dirty[m] marks that
		/// cache stale so that UpdateDisplayList rebuilds it.
		/// </summary>
		List<DsRemoteAlarmDisplayItem>[] displayDBs = new List<DsRemoteAlarmDisplayItem>[DsRemoteAlarmConstants.NUMBER_OF_DISP_MODES];
		/// <summary>
		/// Per-mode entry limits set by Initialize: index 0 active, 1 history, 2 log. Only ADD
		/// enforces them.
		/// </summary>
		int[] alarmDBsizes = new int[DsRemoteAlarmConstants.NUMBER_OF_DISP_MODES];
		bool[] dirty = new bool[DsRemoteAlarmConstants.NUMBER_OF_DISP_MODES];

		/// <summary>
		/// Keyed by server tag id. CreateDisplayItemFromEntry indexes this with each entry's TagId,
		/// so an unknown id throws KeyNotFoundException.
		/// </summary>
		Dictionary<int, DsRemoteAlarmTag> tags = new Dictionary<int, DsRemoteAlarmTag>();
		
		public DsRemoteAlarmGroup(string serverGroupName, string clientGroupName, DataSharingDevice target)
		{
			// Every mode gets its lists here because alarmDBs[i] doubles as the lock object for
			// mode i and is never replaced afterwards.
			for (int i = 0; i < DsRemoteAlarmConstants.NUMBER_OF_DISP_MODES; i++)
			{
				alarmDBs[i] = new List<DsRemoteAlarmEntry>();
				displayDBs[i] = new List<DsRemoteAlarmDisplayItem>();
			}
			ServerGroupName = serverGroupName;
			ClientGroupName = clientGroupName;
			Target = target;
			Enabled = true;
		}

		/// <summary>
		/// Empties every mode and marks the group uninitialized, so UpdateDisplayList returns null
		/// and GroupLabel shows the loading suffix until a new init sequence completes. Tags are
		/// left in place, and the next Initialize clears them.
		/// </summary>
		public void Reset(bool enqueueResubscribe)
		{
			IsInitialized = false;
			for (int i = 0; i < DsRemoteAlarmConstants.NUMBER_OF_DISP_MODES; i++)
			{
				lock (alarmDBs[i])
				{
					alarmDBs[i].Clear();
					displayDBs[i].Clear();
					dirty[i] = true;
					DsRemoteAlarmGroupManager.NotifyAlarmUpdate(this, i);
				}
			}
			// Zero with the dirty flag off matches the now-empty mode-0 list, so AckCount needs no
			// recount.
			_ackCount = 0;
			_dirtyAckCount = false;
			DsRemoteAlarmGroupManager.UpdateActiveCounts();
			if (enqueueResubscribe) // May be false while the device is actually reconnecting; we will resubscribe after the device has been fully updated.
				Target.EnqueueRequest(new AlarmSubscribeRequest(this), RequestPriority.Normal);
		}

		//
		// Initialization fields
		//
		string groupLabel;

		string lolo;
		string lo;
		string nrml;
		string hi;
		string hihi;
		string min;
		string maj;
		string minD;
		string majD;

		string stateAct;
		string stateAck;
		string stateRTN;
		string stateUnack;

		public bool IsInitialized { get; set; }

		/// <summary>
		/// Set to -1 by Initialize, which makes 0 the next packet id ParseDsUpdate accepts.
		/// </summary>
		public int LastReceivedPacketId { get; private set; }

		/// <summary>
		/// Applies an init packet's header and empties entries, display caches and tags, so the tag
		/// and entry data that follow start fresh.
		/// </summary>
		public void Initialize(byte type, int groupId, int activeSize, int historySize, int logSize, int ackMode, string[] groupLabels)
		{
			// Only the first label is kept, and an empty array throws IndexOutOfRangeException.
			groupLabel = groupLabels[0];

			alarmDBsizes[0] = activeSize;
			alarmDBsizes[1] = historySize;
			alarmDBsizes[2] = logSize;

			this.type = type;
			this.ackMode = (byte) ackMode;
			serverGroupId = groupId;

			for (int i = 0; i < DsRemoteAlarmConstants.NUMBER_OF_DISP_MODES; i++)
			{
				alarmDBs[i].Clear();
				displayDBs[i].Clear();
				dirty[i] = true;
			}
			tags.Clear();
			LastReceivedPacketId = -1;
		}

		public void SetTypeMessages(string[] loloMsgs, string[] loMsgs, string[] nrmlMsgs, string[] hiMsgs, string[] hihiMsgs,
			string[] minMsgs, string[] majMsgs, string[] mindMsgs, string[] majdMsgs)
		{
			// Only element 0 of each message array is kept.
			this.lolo = loloMsgs[0];
			this.lo = loMsgs[0];
			this.nrml = nrmlMsgs[0];
			this.hi = hiMsgs[0];
			this.hihi = hihiMsgs[0];
			this.min = minMsgs[0];
			this.minD = mindMsgs[0];
			this.maj = majMsgs[0];
			this.majD = majdMsgs[0];
		}

		public void SetStateMessages(string[] act, string[] ack, string[] RTN, string[] unack)
		{
			// These captions are chosen per entry State in CreateDisplayItemFromEntry.
			this.stateAct = act[0];
			this.stateAck = ack[0];
			this.stateRTN = RTN[0];
			this.stateUnack = unack[0];
		}

		public void AddTag(string name, int id, byte tagType, string plcName, string[] alarmMessages, int severity, string[] limitStrs, int alarmType)
		{
			// Dictionary.Add throws on a duplicate id. ParseDsUpdate catches it and rejects the
			// rest of the packet, keeping the tags added before it. Only the first alarm message
			// and limit string are stored.
			tags.Add(id, new DsRemoteAlarmTag(name, id, plcName, alarmMessages[0], severity, limitStrs[0], alarmType, this));
		}

		public void InitializeComplete()
		{
			// Until this runs, UpdateAlarmBuffer stores entries without notifying anyone, so this
			// triggers the first display and count updates.
			IsInitialized = true;
			if (Enabled)
				DsRemoteAlarmGroupManager.UpdateDisplayList();
			DsRemoteAlarmGroupManager.UpdateActiveCounts();
		}
		//
		// Update fields
		//

		public void UpdateAlarmBuffer(int mode, int operation, int index, byte[] buffer)
		{
			// mode indexes the arrays directly, so a value outside the mode range throws, and
			// ParseDsUpdate turns that into a false return.
			List<DsRemoteAlarmEntry> ary = alarmDBs[mode];
			int maxSize = alarmDBsizes[mode];
			DsRemoteAlarmEntry entry = null;

			DataBuffer entryBuffer = null;
			// buffer is null for DELETE, which carries no entry payload.
			if (buffer != null)
				entryBuffer = new DataBuffer(buffer);
			lock (ary)
			{
				switch (operation)
				{
					case DsRemoteAlarmConstants.ADD: // Add
						entry = new DsRemoteAlarmEntry(entryBuffer, mode, this);
						ary.Add(entry);
						// The list is kept at maxSize by evicting the oldest entry. For example,
						// with maxSize 3 and entries A,B,C, adding D leaves B,C,D.
						if (ary.Count > maxSize)
							ary.RemoveAt(0);
						break;
					case DsRemoteAlarmConstants.CHANGE: // Update
						entry = new DsRemoteAlarmEntry(entryBuffer, mode, this);
						// CHANGE and DELETE use the server's index as is, so the local list must
						// stay in step with the server's. An out-of-range index throws
						// ArgumentOutOfRangeException.
						ary[index] = entry;
						break;
					case DsRemoteAlarmConstants.DELETE: // Remove
						ary.RemoveAt(index);
						break;
					default:
						break;
				}
				// Every operation, including an unknown one, marks the cache stale.
				dirty[mode] = true;
				if (mode == 0) // Invalidate the ack count
					_dirtyAckCount = true;
			}
			if (!IsInitialized)
				return;
			// Other modes or disabled groups are rebuilt later from the dirty flag, when their
			// mode is next shown.
			if (Enabled && mode == DsRemoteAlarmGroupManager.CurrentDisplayMode)
				DsRemoteAlarmGroupManager.NotifyAlarmUpdate(this, mode);
			if (mode == 0) // The active count may have changed.
				DsRemoteAlarmGroupManager.UpdateActiveCounts();
		}

		/// <summary>
		/// Pairs an entry with its state caption and its tag's alarm text, substituting dynamic
		/// values through GetDynamicString. UpdateDisplayList calls it while holding the mode's
		/// lock.
		/// </summary>
		DsRemoteAlarmDisplayItem CreateDisplayItemFromEntry(DsRemoteAlarmEntry entry)
		{
			// DB_STATE_ACTIVE   = 1; 
			// DB_STATE_ACK      = 2; 
			// DB_STATE_RTN      = 3; 
			// DB_STATE_UNACK    = 4;
			string stateMsg;
			switch (entry.State)
			{
				case DsRemoteAlarmConstants.ALRM:
					stateMsg = stateAct;
					break;
				case DsRemoteAlarmConstants.ACK:
					stateMsg = stateAck;
					break;
				case DsRemoteAlarmConstants.UNACK:
					stateMsg = stateUnack;
					break;
				case DsRemoteAlarmConstants.RTN:
					stateMsg = stateRTN;
					break;
				default:
					// The throw aborts UpdateDisplayList's rebuild before dirty is cleared,
					// leaving the cache partly filled.
					throw new Exception("DsRemoteAlarmEntry object has invalid state.");
			}

			string alarmMsg = tags[entry.TagId].AlarmMessage;
			if (entry.HasDynamicData)
				alarmMsg = entry.GetDynamicString(alarmMsg);

			return new DsRemoteAlarmDisplayItem(stateMsg, alarmMsg, entry);
		}

		public void UpdateAlarmCounter(byte tagType, int value)
		{
		}

		//
		// Display fields
		//
		public bool Enabled { get; set; }

		/// <summary>
		/// Counts every entry in mode 0, whether or not it is ackable.
		/// </summary>
		public int ActiveCount { get { return alarmDBs[0].Count; } }

		/// <summary>
		/// GroupLabel begins with the device display name, so groups sort by device and then by
		/// label. An uninitialized group's label carries the loading suffix, which can change its
		/// position.
		/// </summary>
		public int CompareTo(DsRemoteAlarmGroup other)
		{
			return this.GroupLabel.CompareTo(other.GroupLabel);
		}

		/// <summary>
		/// Returns null until initialized, and Merge treats null as empty. The cache is rebuilt
		/// only when dirty, and the caller gets a copy, so later buffer updates don't change the
		/// list it is merging.
		/// </summary>
		public List<DsRemoteAlarmDisplayItem> UpdateDisplayList(int mode)
		{
			if (!IsInitialized)
				return null;

			lock (alarmDBs[mode])
			{
				if (dirty[mode])
				{
					displayDBs[mode].Clear();
					foreach (DsRemoteAlarmEntry entry in alarmDBs[mode])
						displayDBs[mode].Add(CreateDisplayItemFromEntry(entry));
					dirty[mode] = false;
				}
				return new List<DsRemoteAlarmDisplayItem>(displayDBs[mode]);
			}
		}

		/// <summary>
		/// The packet id is recorded only after the device sends the receipt, so a failed send
		/// leaves the same id expected next.
		/// </summary>
		public bool AcknowledgeLastReceivedPacket(int lockID)
		{
			if (!Target.SendAlarmUpdateReceipt(this, lockID))
				return false;
			LastReceivedPacketId = lockID;
			return true;
		}

		//
		// Control operations
		//
		
		public void ClearAllAlarms(int mode)
		{
			// Only enqueues a request on the device; no local entries are cleared here.
			Target.EnqueueRequest(new AlarmDeleteAllRequest(this, mode), RequestPriority.Normal);
		}

		public void AckAllAlarms()
		{
			Target.EnqueueRequest(new AlarmAckAllRequest(this), RequestPriority.Normal);
		}

		//
		// General purpose properties
		//
		private int _ackCount;
		private bool _dirtyAckCount;
		/// <summary>
		/// Recounts ackable mode-0 entries under the mode-0 lock only after a mode-0 change. For
		/// example, three entries of which two report IsAckable give 2, which is cached until the
		/// next change.
		/// </summary>
		public int AckCount
		{
			get
			{
				lock (alarmDBs[0])
				{
					if (_dirtyAckCount)
					{
						var count = 0;
						foreach (var x in alarmDBs[0])
							if (x.IsAckable())
								count += 1;
						_ackCount = count;
						_dirtyAckCount = false;
					}
				}
				return _ackCount;
			}
		}
		
		// Cached initialization fields
		private byte ackMode;
		private byte type;
		private int serverGroupId;
		
		public string ServerGroupName { get; private set; }
		public string ClientGroupName { get; private set; }
		public string GroupLabel
		{
			get
			{
				// Falls back to ServerGroupName before Initialize sets a label. For example,
				// device "Panel", no label, server name "G1" and not initialized give "Panel - G1"
				// followed by two spaces and the loading text.
				var gl = groupLabel ?? ServerGroupName;
				var suffix = "";
				if (!IsInitialized)
					suffix = "  " + Global.Context.GetString(Resource.String.alarms_group_loading);
				return string.Format("{0} - {1}{2}", Target.DisplayName, gl, suffix);
			}
		}
		public DataSharingDevice Target { get; private set; }
	}

	/// <summary>
	/// Immutable tag data from an add-tags packet. Display items take their alarm text from
	/// AlarmMessage.
	/// </summary>
	public class DsRemoteAlarmTag
	{
		public string Name { get; private set; }
		public int Id { get; private set; }
		public string PlcName { get; private set; }
		public string AlarmMessage { get; private set; }
		public int Severity { get; private set; }
		public string LimitString { get; private set; }
		public int AlarmType { get; private set; }
		public DsRemoteAlarmGroup Group { get; private set; }

		public DsRemoteAlarmTag(string name, int id, string plcName, string alarmMsg, int severity, string limitStr, int alarmType, DsRemoteAlarmGroup group)
		{
			this.Name = name;
			this.Id = id;
			this.PlcName = plcName;
			this.AlarmMessage = alarmMsg;
			this.Severity = severity;
			this.LimitString = limitStr;
			this.AlarmType = alarmType;
			this.Group = group;
		}
	}
}
