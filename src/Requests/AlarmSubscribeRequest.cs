/*
 * Request that carries only the alarm group to subscribe to and contains no logic.
 */
using HMI.Communications;
using HMI.Core;

namespace HMI.Requests
{
    public class AlarmSubscribeRequest : Request
    {
        public DsRemoteAlarmGroup Group { get; set; }

        public AlarmSubscribeRequest(DsRemoteAlarmGroup group) : base()
        {
            Group = group;
        }
    }
}
