/*
 * Subscribes the requesting client to workspace-updated events. Start looks up the
 * WorkspaceUpdatedHandler registered under the message name, asks it to subscribe the client, and
 * answers with an ACK carrying the request ID and Success or Error.
 */
using System;
using SyncLib.Messaging.Enum;
using SyncLib.Messaging.Messages.Response;
using SyncLib.Messaging.Messages.Events.Subscribe;
using SyncLib.Messaging.Messages.Events.Handlers;

namespace SyncLib.Messaging.Messages.Action.Subscribe
{
    public class WorkspaceUpdated : RequestAction
    {
        private Messages.Events.Subscribe.WorkspaceUpdated WorkspaceUpdatedSubscription;
        public WorkspaceUpdated(SyncClient pClient, Messages.Events.Subscribe.WorkspaceUpdated pMessage) : base(pClient, pMessage)
        { WorkspaceUpdatedSubscription = pMessage; }

        public override ResponseMessage Start()
        {
            Log.Info("Client " + Client.ID + ": Subscribe to WorkspaceUpdated for " + WorkspaceUpdatedSubscription.WorkspaceName);

            // The boolean returned by the handler's Subscribe decides the response code.
            if (SubscriptionHandler.GetHandler<WorkspaceUpdatedHandler>(WorkspaceUpdatedSubscription.Name)
                .Subscribe(Client, WorkspaceUpdatedSubscription))
            {
                Log.Info("Subscribe successful");
                return new ACK(Request.ID, ResponseCode.Success);
            }
            else
            Log.Info("Subscribe failed");
            // Reached only on failure, because the success branch has already returned; the else
            // covers just the log line above.
            return new ACK(Request.ID, ResponseCode.Error);
        }
    }
}
