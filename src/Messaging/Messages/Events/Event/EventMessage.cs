using System;
using SyncLib.Messaging.Messages;

namespace SyncLib.Messaging.Messages.Events.Event
{
    /// <summary>
    /// Every event message carries MessageType.Event and a new random ID.
    /// </summary>
    public abstract class EventMessage : RequestMessage
    {
        public EventMessage() : base(SyncLib.Messaging.Enum.MessageType.Event)
        {
        }

    }
}
