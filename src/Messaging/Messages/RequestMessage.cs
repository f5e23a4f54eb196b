using System;

namespace SyncLib.Messaging.Messages
{
    /// <summary>
    /// Each request gets a new random ID at construction; a deserialized ID from the JSON replaces
    /// it.
    /// </summary>
    public abstract class RequestMessage : Message
    {
        public RequestMessage() :base(Enum.MessageType.Request, Guid.NewGuid())
        {
        }

        public RequestMessage(Enum.MessageType pType) : base(pType, Guid.NewGuid())
        {
        }
    }
}
