/*
 * Reverses the subscribe action. Start looks up the WorkspaceUpdatedHandler under the message name
 * and asks it to remove the client's subscription. It returns an ACK for the request ID with
 * Success if the handler reports true, otherwise Error. Only the attempt is logged, not the
 * outcome.
 */
using System;
using SyncLib.Messaging.Enum;
using SyncLib.Messaging.Messages.Response;
using SyncLib.Messaging.Messages.Events.UnSubscribe;
using SyncLib.Messaging.Messages.Events.Handlers;

namespace SyncLib.Messaging.Messages.Action.UnSubscribe
{
    public class WorkspaceUpdated : RequestAction
    {
        private Messages.Events.UnSubscribe.WorkspaceUpdated WorkspaceUpdatedSubscription;
        public WorkspaceUpdated(SyncClient pClient, Messages.Events.UnSubscribe.WorkspaceUpdated pMessage) : base(pClient, pMessage)
        { WorkspaceUpdatedSubscription = pMessage; }

        public override ResponseMessage Start()
        {
            Log.Info("Client " + Client.ID + ": UnSubscribe to WorkspaceUpdated for " + WorkspaceUpdatedSubscription.WorkspaceName);

            // A false result from UnSubscribe falls through to the Error ACK below.
            if (SubscriptionHandler.GetHandler<WorkspaceUpdatedHandler>(WorkspaceUpdatedSubscription.Name)
                .UnSubscribe(Client, WorkspaceUpdatedSubscription))
            {
                return new ACK(Request.ID, ResponseCode.Success);
            }
            return new ACK(Request.ID, ResponseCode.Error);
        }
    }
}
