/*
 * Request naming the subscription group to unsubscribe; the group is required.
 */
namespace HMI.Requests
{
    public class UnsubscribeRequest:Request
    {
        public int Group { get; set; }
        public UnsubscribeRequest(int group)
        {
            this.Group = group;
        }
    }
}
