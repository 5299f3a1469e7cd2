/*
 * Request pairing a remote variable with the CoreValue to write to it; both are stored as passed,
 * null included.
 */
using HMI.Core;
using HMI.Variables;

namespace HMI.Requests
{
    public class WriteRequest:Request
    {
        public RemoteVariable VariableToWrite { get; set; }
        public CoreValue ValueToWrite { get; set; }
        public WriteRequest(RemoteVariable variable, CoreValue valueToWrite)
        {
            this.VariableToWrite = variable;
            this.ValueToWrite = valueToWrite;
        }
    }
}
