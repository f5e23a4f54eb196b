using SyncLib.Messaging.Messages;
using System;

namespace SyncLib.Messaging.Messages
{
    /// <summary>
    /// Notifications carry MessageType.Notification and resolve under Messages.Notification in the
    /// factory.
    /// </summary>
    public abstract class NotificationMessage : RequestMessage
    {
        public NotificationMessage()
            : base(SyncLib.Messaging.Enum.MessageType.Notification)
        {
        }
    }
}
