/*
 * Handles an info notification by writing its message text to the log.
 */
using System;
using SyncLib.Messaging.Messages.Notification;
using SyncLib.Messaging.Messages.Events.Event;

namespace SyncLib.Messaging.Messages.Action.Notification
{
    public class Info : NotificationAction
    {
        /// <summary>
        /// Keeps the notification with its concrete type so Start can read Message without a cast.
        /// </summary>
        private Messages.Notification.Info InfoMessage { get; set; }

        public Info(SyncClient pClient, Messages.Notification.Info pMessage) : base(pClient, pMessage)
        {
            InfoMessage = pMessage;
        }

        public override void Start()
        {
            Log.Info(InfoMessage.Message);
        }
    }
}
