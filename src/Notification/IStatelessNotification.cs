/*
 * Adds no members to INotification; it only marks implementing types.
 */
namespace HMI.Notification
{
    public interface IStatelessNotification : INotification
    {
    }
}
