/*
 * Holds demo alarm data for display: an ackable count, a list of group names, and three lists of
 * alarm items, one per display mode. DemoAlarmDisplayItem wraps a single alarm and turns its raw
 * timestamp and numeric state into the strings shown in the list. DemoAlarmView reads AlarmRecords
 * by its current display-mode index.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace HMI.Communications
{
    public class DemoAlarmManager
    {
        public int AckableCount
        {
            get;
            set;
        }

        public string[] GroupList
        {
            get;
            set;
        }

        public List<DemoAlarmDisplayItem>[] AlarmRecords
        {
            get;
            set;
        }

        public DemoAlarmManager()
        {
            AckableCount = 0;
            // Starts as an empty array rather than null, so callers reading Length get 0.
            GroupList = new string[] { };
            // One list of its own per mode.
            AlarmRecords = Enumerable.Range(0, 3).Select(i => new List<DemoAlarmDisplayItem>()).ToArray();
        }
    }

    public class DemoAlarmDisplayItem
    {
        private DateTime timestamp;

        /// <summary>
        /// DemoAlarmDisplayItem constructor
        /// </summary>
        /// <param name="time"></param>
        /// <param name="msg"></param>
        /// <param name="ackable"></param>
        /// <param name="state"></param>
        public DemoAlarmDisplayItem(DateTime time, string msg, bool ackable, int state)
        {
            // Stored privately; only the formatted Date string is exposed.
            this.timestamp = time;
            this.Message = msg;
            this.IsAckable = ackable;
            this.AlarmState = state;
        }

        public string Date
        {
            get
            {
                // Converts to local time first, then formats with a 24-hour clock and zero-padded
                // fields.
                return timestamp.ToLocalTime().ToString("yyyy/MM/dd HH:mm:ss");
            }
        }

        public string Message
        {
            get;
            set;
        }

        public bool IsAckable
        {
            get;
            set;
        }

        public string StateMessage
        {
            get
            {
                switch (AlarmState)
                {
                    case 1: // CDS.CDS_ALARM_STATE_ACTIVE
                        return "ACTIVE";
                    case 2: // CDS.CDS_ALARM_STATE_ACK 
                        return "ACK";
                    case 3: // CDS.CDS_ALARM_STATE_RTN
                        return "RTN";
                    case 4: // CDS.CDS_ALARM_STATE_UNACK
                        return "UNACK";
                    // Any other state value, including 0, shows no state text.
                    default:
                        return "";
                }
            }
        }

        public int AlarmState
        {
            get;
            set;
        }
    }
}
