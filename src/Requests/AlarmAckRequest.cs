/*
 * Carries an alarm group, one entry and an integer display mode, all set once in the constructor
 * because the setters are private.
 */
using HMI.Communications;
using HMI.Core;
using HMI.DataHandling;


namespace HMI.Requests
{
    class AlarmAckRequest : Request
    {
        public DsRemoteAlarmGroup Group { get; private set; }
        public DsRemoteAlarmEntry Entry { get; private set; }
        public int DisplayMode { get; private set; }

        public AlarmAckRequest(DsRemoteAlarmGroup group, int mode, DsRemoteAlarmEntry entry) : base()
        {
            Group = group;
            DisplayMode = mode;
            Entry = entry;
        }
    }
}
