/*
 * Request to clear events for a task. It overrides Name to return MessageName.ClearEvents.
 */
using System;
using SyncLib.Messaging.Enum;

namespace SyncLib.Messaging.Messages.Request
{
    public class ClearEvents : RequestMessage
    {
        public ClearEvents(Guid pTaskID)
        {
            TaskID = pTaskID;
        }

        public override MessageName Name => MessageName.ClearEvents;
    }
}
