using System.Collections.Generic;

namespace SyncLib.Messaging.Messages.Events.Handlers
{
    /// <summary>
    /// Subclasses need a public parameterless constructor, because SubscriptionHandler builds them
    /// with Activator.CreateInstance.
    /// </summary>
    public abstract class MessageEventHandler : Base
    {
        public abstract List<string> Info();

        protected MessageEventHandler()
        {
        }
    }
}
