/*
 * Two callbacks taking an Error, one on acknowledge and one on clear.
 */
namespace HMI.Errors
{
    public interface IErrorListener
    {
        void OnErrorAcknowledged(Error error);
        void OnErrorCleared(Error error);
    }
}
