using System;
using SyncLib.Messaging.Messages;

namespace SyncLib.Messaging.Messages.Events.Subscribe
{
    /// <summary>
    /// Subscribe messages carry MessageType.Subscribe; the factory resolves them under
    /// Events.Subscribe.
    /// </summary>
    public abstract class SubscribeMessage : RequestMessage
    {


        public SubscribeMessage() : base(SyncLib.Messaging.Enum.MessageType.Subscribe)
        {
        }

    }
}
