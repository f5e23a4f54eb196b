using SyncLib.Messaging.Messages.Events.Handlers;

namespace SyncLib.Messaging.Messages.Action.Event
{
    /// <summary>
    /// Hands a WorkspaceUpdated event to its subscribers
    /// </summary>
    public class WorkspaceUpdated : EventAction
    {
        private Messages.Events.Event.WorkspaceUpdated WorkspaceUpdatedEvent;

        public WorkspaceUpdated(SyncClient pClient, Messages.Events.Event.WorkspaceUpdated pMessage) : base(pClient, pMessage)
        { WorkspaceUpdatedEvent = pMessage; }

        public override void Start()
        {
            Log.Info("Client " + Client.ID + ": WorkspaceUpdated for " + WorkspaceUpdatedEvent.WorkspaceName);
            // The handler is looked up by the event's own Name, so it reaches the subscribers
            // registered under that name.
            SubscriptionHandler.GetHandler<WorkspaceUpdatedHandler>(WorkspaceUpdatedEvent.Name).Notify(WorkspaceUpdatedEvent);
        }
    }
}
