using System;
using SyncLib.Messaging.Messages;

namespace SyncLib.Messaging.Messages.Events.UnSubscribe
{
    /// <summary>
    /// Unsubscribe messages carry MessageType.UnSubscribe; the factory resolves them under
    /// Events.UnSubscribe.
    /// </summary>
    public abstract class UnSubscribeMessage : RequestMessage
    {
        public UnSubscribeMessage(): base(SyncLib.Messaging.Enum.MessageType.UnSubscribe)
        {

        }
    }
}
