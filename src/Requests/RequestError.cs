/*
 * Kinds of failure a request can end with, from local to remote.
 */
namespace HMI.Requests
{
    public enum RequestError
    {
        LocalQueueError,
        CommunicationError,
        InvalidParameter,
        UnsupportedOperation,
        Timeout,
        RemoteError
    }
}
