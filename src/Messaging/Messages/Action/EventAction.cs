/*
 * Abstract base for actions started by an event message; subclasses implement Start, which returns
 * nothing.
 */
using System;
using SyncLib.Messaging.Messages.Events.Event;

namespace SyncLib.Messaging.Messages.Action
{
    public abstract class EventAction : BaseAction
    {
        public EventAction(SyncClient pClient, EventMessage pMessage) : base(pClient, pMessage)
        {
        }

        public abstract void Start();
    }
}
