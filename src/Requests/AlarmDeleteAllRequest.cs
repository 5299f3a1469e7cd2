/*
 * Holds an alarm group and an integer display mode for a delete-all request, and both stay
 * settable after construction.
 */
using HMI.Communications;

namespace HMI.Requests
{
    class AlarmDeleteAllRequest : Request
    {
        public DsRemoteAlarmGroup Group { get; set; }
        public int DisplayMode { get; set; }

        public AlarmDeleteAllRequest(DsRemoteAlarmGroup group, int mode) : base() 
        {
            Group = group;
            DisplayMode = mode;
        }
    }
}
