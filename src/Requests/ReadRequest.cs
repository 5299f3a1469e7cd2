/*
 * Request naming the single remote variable to read, with no other state.
 */
using HMI.Utils;
using HMI.Variables;

namespace HMI.Requests
{
    public class ReadRequest : Request
    {
        public RemoteVariable VariableToRead { get; set; }

        public ReadRequest(RemoteVariable variable) : base()
        {
            VariableToRead = variable;
        }
    }
}
