/*
 * Request that carries the remote variables to subscribe and their group number, which defaults to
 * zero when omitted.
 */
using System.Collections.Generic;
using HMI.Variables;

namespace HMI.Requests
{
    public class SubscribeRequest:Request
    {
        public List<RemoteVariable> Variables { get; set; }
        public int Group { get; set; }
        public SubscribeRequest(List<RemoteVariable> variables, int group = 0)
        {
            this.Variables = variables;
            this.Group = group;
        }
    }
}
