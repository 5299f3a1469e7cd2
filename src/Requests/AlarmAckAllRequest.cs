/*
 * Holds one alarm group for an acknowledge-all request and has no behavior of its own.
 */
using HMI.Communications;

namespace HMI.Requests
{
    class AlarmAckAllRequest : Request
    {
        public DsRemoteAlarmGroup Group { get; set; }

        public AlarmAckAllRequest(DsRemoteAlarmGroup group) : base() 
        {
            Group = group;
        }
    }
}
