/*
 * Callbacks for changes to one error (added, acknowledged, cleared) and to a whole channel.
 */
namespace HMI.Errors
{
    public interface IErrorChannelListener
    {
        void OnErrorAdded(Error error);
        void OnErrorAcknowledged(Error error);
        void OnErrorCleared(Error error);

        void OnChannelAcknowledged();
        void OnChannelReset();
        void OnChannelCleared();
    }
}
