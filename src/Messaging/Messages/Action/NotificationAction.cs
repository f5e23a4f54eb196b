/*
 * Abstract base for actions run on a notification message; Start produces no response.
 */
namespace SyncLib.Messaging.Messages.Action
{
    public abstract class NotificationAction : BaseAction
    {
        public NotificationAction(SyncClient pClient, NotificationMessage pMessage) : base(pClient, pMessage)
        {
        }

        public abstract void Start();
    }
}
