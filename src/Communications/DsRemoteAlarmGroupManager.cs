/*
 * Routes data-sharing alarm packets to registered groups and publishes merged display lists and
 * alarm counts to listeners. ParseDsUpdate reads the packet header, looks up the group and applies
 * the init, add-tags, init-complete, reset, update or ping opcode; it returns false on unknown
 * data or any exception. Groups call back into NotifyAlarmUpdate and UpdateActiveCounts. At most
 * one background thread rebuilds the display at a time, and requests that arrive while it runs set
 * repeatUpdate so it loops again. Each rebuild merges the enabled groups' lists for
 * CurrentDisplayMode and hands every listener its own copy.
 */
using System;
using System.Collections.Generic;
using HMI.DataHandling;
using HMI.Protocols;
using HMI.Utils;
using System.Threading;

namespace HMI.Communications
{
	public static class DsRemoteAlarmGroupManager
	{
		//
		// Parsing, registering and initialization
		//

		static HashSet<IRemoteAlarmUpdateListener> listeners = new HashSet<IRemoteAlarmUpdateListener>();
		static HashSet<IRemoteAlarmCountListener> countListeners = new HashSet<IRemoteAlarmCountListener>();
		/// <summary>
		/// RegisterGroup keys groups by client name, while ParseDsUpdate looks them up by the
		/// server group name read from the packet, so a group receives data only when the two names
		/// match.
		/// </summary>
		static Dictionary<string, DsRemoteAlarmGroup> groups = new Dictionary<string, DsRemoteAlarmGroup>();
		/// <summary>
		/// Guards updateThreadRunning and repeatUpdate, which together keep at most one update
		/// thread alive.
		/// </summary>
		static object updateSemaphore = new object();
		static bool updateThreadRunning = false;
		static bool repeatUpdate = false;

		public static bool ParseDsUpdate(DataBuffer buff)
		{
			try
			{
				// The leading byte is skipped, the next byte is the opcode, and the first string
				// is read and discarded before the group name.
				buff.GetByte();
				byte opcode = buff.GetByte();
				DataSharingProtocol.ReadDsStringFromBuffer(buff);
				string serverGroup = DataSharingProtocol.ReadDsStringFromBuffer(buff);
				// An unknown name throws KeyNotFoundException, which is caught below and rejects
				// the packet.
				var group = groups[serverGroup];

				switch (opcode)
				{
					case 0: // Init
						// A repeated init for an initialized group is ignored, and the rest of its
						// fields are not read.
						if (group.IsInitialized)
							break;
						
						byte type = buff.GetByte();
						int groupID = buff.DecodeInt();
						int aSize = buff.DecodeInt();
						int hSize = buff.DecodeInt();
						int lSize = buff.DecodeInt();
						int ackMode = buff.DecodeInt();
						var groupLabels = DataSharingProtocol.ReadDsStringArrayFromBuffer(buff);
						// The field order is fixed: header values and labels, then nine
						// type-message arrays, then four state-message arrays.
						group.Initialize(type, groupID, aSize, hSize, lSize, ackMode, groupLabels);

						var lolo = DataSharingProtocol.ReadDsStringArrayFromBuffer(buff);
						var lo = DataSharingProtocol.ReadDsStringArrayFromBuffer(buff);
						var nrml = DataSharingProtocol.ReadDsStringArrayFromBuffer(buff);
						var hi = DataSharingProtocol.ReadDsStringArrayFromBuffer(buff);
						var hihi = DataSharingProtocol.ReadDsStringArrayFromBuffer(buff);
						var min = DataSharingProtocol.ReadDsStringArrayFromBuffer(buff);
						var maj = DataSharingProtocol.ReadDsStringArrayFromBuffer(buff);
						var mind = DataSharingProtocol.ReadDsStringArrayFromBuffer(buff);
						var majd = DataSharingProtocol.ReadDsStringArrayFromBuffer(buff);
						group.SetTypeMessages(lolo, lo, nrml, hi, hihi, min, maj, mind, majd);

						var act = DataSharingProtocol.ReadDsStringArrayFromBuffer(buff);
						var ack = DataSharingProtocol.ReadDsStringArrayFromBuffer(buff);
						var rtn = DataSharingProtocol.ReadDsStringArrayFromBuffer(buff);
						var unack = DataSharingProtocol.ReadDsStringArrayFromBuffer(buff);
						group.SetStateMessages(act, ack, rtn, unack);
						break;
					case 5: // Reset
						// Unlike the packet-gap case below, this reset does not enqueue a
						// resubscribe.
						group.Reset(false);
						break;
					case 1: // Add tags
						// Tag records follow one another until the buffer is empty. A truncated
						// record throws and rejects the packet after the earlier tags have been
						// added.
						while (buff.RemainingBytes > 0)
						{
							string name = DataSharingProtocol.ReadDsStringFromBuffer(buff);
							int id = buff.DecodeInt();
							byte tagType = buff.GetByte();
							string plcName = DataSharingProtocol.ReadDsStringFromBuffer(buff);
							var alarmMessages = DataSharingProtocol.ReadDsStringArrayFromBuffer(buff);
							int severity = buff.DecodeInt();
							var limitStrs = DataSharingProtocol.ReadDsStringArrayFromBuffer(buff);
							int alarmType = buff.DecodeInt();
							group.AddTag(name, id, tagType, plcName, alarmMessages, severity, limitStrs, alarmType);
						}
						break;
					case 8: // Init complete
						group.InitializeComplete();
						break;
					case 2: // Update alarmDBs and counters
						int packetID = buff.DecodeInt();
						// Packets must arrive in order. With LastReceivedPacketId 4, packet 5 is
						// applied and acknowledged, packet 4 is treated as a resend and ignored,
						// and any other id, such as 7, resets the group and requests a
						// resubscribe.
						if (packetID == group.LastReceivedPacketId + 1)
						{
							while (buff.RemainingBytes > 0)
							{
								byte dataType = buff.GetByte();
								if (dataType == 0) // AlarmDB data.
								{
									int mode = buff.DecodeInt();
									int operation = buff.DecodeInt();
									int index = buff.DecodeInt();
									// DELETE records carry no payload, so no byte array is read
									// for them.
									byte[] buffer = (operation == DsRemoteAlarmConstants.DELETE ? null : DataSharingProtocol.GetByteArray(buff));
									group.UpdateAlarmBuffer(mode, operation, index, buffer);
								}
								else if (dataType == 1) // Version or counter data.
								{
									byte tagType = buff.GetByte();
									int value = buff.DecodeInt();
									group.UpdateAlarmCounter(tagType, value);
								}
								else
									return false;
							}
							// The receipt goes out only after every record has been applied. If
							// sending fails, the packet id is not recorded.
							if (!group.AcknowledgeLastReceivedPacket(packetID))
								return false;
						}
						else if (packetID == group.LastReceivedPacketId)
						{
							// This is a resend of a lost packet, and we already got it
							//   -- ignore it
						}
						else
						{
							// We missed updates -- something gone wrong between devices, e.g. one client reset in the middle of a session.
							group.Reset(true);
						}
						break;
					case 7: // Ping
						// A ping carries one byte, which is read and discarded.
						buff.GetByte();
						break;
						
					default:
						return false;
				}
			}
			catch (Exception e)
			{
				Trace.Debug("DsRemoteAlarmGroupManager: " + e.Message);
				return false;
			}
			return true;
		}

		public static void RegisterGroup(DsRemoteAlarmGroup group)
		{
			// Registering again under the same client name replaces the earlier group.
			groups[group.ClientGroupName] = group;
		}

		//
		// Listener management
		//

		public static void RegisterListener(IRemoteAlarmUpdateListener listener)
		{
			lock(listeners) 
			{
				listeners.Add(listener);
			}
		}

		public static void UnregisterListener(IRemoteAlarmUpdateListener listener)
		{
			lock(listeners) 
			{
				listeners.Remove(listener);
			}
		}

		public static void RegisterCountListener(IRemoteAlarmCountListener listener)
		{
			lock (countListeners)
			{
				countListeners.Add(listener);
			}
		}

		public static void UnregisterCountListener(IRemoteAlarmCountListener listener)
		{
			lock (countListeners)
			{
				countListeners.Remove(listener);
			}
		}

		//
		// Update handling
		//
		// Note that the actual update events are run on the data devices' threads.
		//

		// Important not to lock on updateSemaphore in here.
		public static void UpdateActiveCounts()
		{
			// Sums ActiveCount and AckCount over all groups, and separately over enabled ones,
			// then sends each listener only the counts its GetCountType flags select. For example,
			// ACTIVE_ALL | ACKABLE_ENABLED yields two calls.
			int enNotAck, allNotAck, enAck, allAck;

			// First we should check whether anyone is even listening -- otherwise it's pointless to be doing all this work!
			lock (countListeners)
			{
				// With no count listeners, the per-group AckCount recounts are skipped entirely.
				if (countListeners.Count == 0)
					return;
			}

			// Calculate the counts
			enNotAck = enAck = allNotAck = allAck = 0;
			foreach (var g in groups.Values)
			{
				var notAck = g.ActiveCount;
				var ack = g.AckCount;
				allNotAck += notAck;
				allAck += ack;
				if (g.Enabled)
				{
					enNotAck += notAck;
					enAck += ack;
				}
			}

			// Propagate
			lock (countListeners)
			{
				foreach (IRemoteAlarmCountListener l in countListeners)
				{
					AlarmCountType tmpCountType = l.GetCountType();
					if (tmpCountType.HasFlag(AlarmCountType.ACTIVE_ENABLED))
						l.NotifyAlarmCountUpdate(AlarmCountType.ACTIVE_ENABLED, enNotAck);
					if (tmpCountType.HasFlag(AlarmCountType.ACTIVE_ALL))
						l.NotifyAlarmCountUpdate(AlarmCountType.ACTIVE_ALL, allNotAck);
					if (tmpCountType.HasFlag(AlarmCountType.ACKABLE_ENABLED))
						l.NotifyAlarmCountUpdate(AlarmCountType.ACKABLE_ENABLED, enAck);
					if (tmpCountType.HasFlag(AlarmCountType.ACKABLE_ALL))
						l.NotifyAlarmCountUpdate(AlarmCountType.ACKABLE_ALL, allAck); 
				}
			}
		}

		// The active display mode - the one that is currently displayed in the UI.
		// Used for prioritizing updates on active mode over updates in other modes,
		//   and disregarding updates in any other than the active mode.
		static int _currentDisplayMode = 0;
		public static int CurrentDisplayMode
		{
			get
			{
				return _currentDisplayMode;
			}
			set
			{
				// Out-of-range values are ignored, and setting the current mode again does not
				// trigger a rebuild.
				if ((value >= 0) && (value < DsRemoteAlarmConstants.NUMBER_OF_DISP_MODES))
				{
					if (value != _currentDisplayMode)
					{
						_currentDisplayMode = value;
						UpdateDisplayList();
					}
				}
			}
		}

		// Used only to display group enable/disables, by resetting the view
		public static List<DsRemoteAlarmGroup> GetGroupList()
		{
			var list = new List<DsRemoteAlarmGroup>(groups.Values);
			// Sorting uses DsRemoteAlarmGroup.CompareTo, which orders by label.
			list.Sort();
			return list;
		}

		public static void NotifyAlarmUpdate(DsRemoteAlarmGroup group, int displayMode)
		{
			// Changes in other modes or disabled groups stay pending in the group's dirty flag
			// until that mode is displayed.
			if (displayMode != CurrentDisplayMode || !group.Enabled)
				return;
			UpdateDisplayList();
		}

		public static void UpdateDisplayList()
		{
			lock(updateSemaphore)
			{
				// With no display listeners no thread starts, and the dirty flags keep pending
				// changes for later.
				if (listeners.Count == 0)
					return;
				// Many notifications during one rebuild collapse into a single extra pass.
				if (updateThreadRunning)
				{
					repeatUpdate = true;
					return;
				}
				else
				{
					updateThreadRunning = true;
					new Thread(updateThread).Start();
				}
			}
		}

		public static void ResetGroupManager()
		{
			// A running update thread sees no listeners at its next check and exits without
			// delivering.
			listeners.Clear();
			countListeners.Clear();
			groups.Clear();
		}

		// Executes the update, and loops if necessary.
		private static void updateThread()
		{
			// The flags are checked after merging. Without a repeat request, the flag is cleared
			// and this pass's list is still delivered before the loop ends; with no listeners
			// left, the thread exits without delivering.
			while (updateThreadRunning)
			{
				var list = new List<DsRemoteAlarmDisplayItem>();
				foreach (DsRemoteAlarmGroup g in groups.Values)
				{
					if (g.Enabled)
						list = Merge(list, g.UpdateDisplayList(CurrentDisplayMode));
				}
				lock (updateSemaphore)
				{
					if (listeners.Count == 0)
					{
						updateThreadRunning = false;
						repeatUpdate = false;
						break;
					}
					else if (!repeatUpdate)
					{
						updateThreadRunning = false;
					}
					else
						repeatUpdate = false;
				}
				lock (listeners)
				{
					foreach (IRemoteAlarmUpdateListener l in listeners)
					{
						// Each listener gets its own copy, so one listener's changes don't reach
						// the others.
						l.UpdateAvailable(new List<DsRemoteAlarmDisplayItem>(list));
					}
				}
			}
		}

		/// <summary>
		/// A two-way merge by DsRemoteAlarmDisplayItem.CompareTo in which ties take src2 first.
		/// Ordered inputs such as 1,4 and 2,3 give 1,2,3,4. When one side is null or empty, the
		/// other list itself is returned rather than a copy.
		/// </summary>
		private static List<DsRemoteAlarmDisplayItem> Merge(List<DsRemoteAlarmDisplayItem> src1, List<DsRemoteAlarmDisplayItem> src2)
		{
			// Trivial special cases
			if (src2 == null || src2.Count == 0)
			{
				if (src1 != null)
					return src1;
				else
					return new List<DsRemoteAlarmDisplayItem>();
			}
			if (src1 == null || src1.Count == 0)
			{
				return src2;
			}
			
			var result = new List<DsRemoteAlarmDisplayItem>();
			int index1 = 0, index2 = 0;
			while ((index1 < src1.Count) || (index2 < src2.Count))
			{
				if (index1 == src1.Count)
				{
					result.AddRange(src2.GetRange(index2, src2.Count - index2));
					break;
				}
				else if (index2 == src2.Count)
				{
					result.AddRange(src1.GetRange(index1, src1.Count - index1));
					break;
				}
				else // Decide wich one is first
				{
					if (src1[index1].CompareTo(src2[index2]) < 0)
						result.Add(src1[index1++]);
					else
						result.Add(src2[index2++]);
				}
			}
			return result;
		}
	}
}
