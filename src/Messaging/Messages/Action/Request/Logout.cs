using SyncLib.Messaging.Enum;
using SyncLib.Messaging.Messages.Response;

namespace SyncLib.Messaging.Messages.Action.Request
{
    /// <summary>
    /// Removes the account from the connection's AuthContext, which ends its subscriptions
    /// </summary>
    public class Logout : RequestAction
    {
        private Messages.Request.Logout LogoutRequest;

        public Logout(SyncClient pClient, Messages.Request.Logout pMessage) : base(pClient, pMessage)
        { LogoutRequest = pMessage; }

        public override ResponseMessage Start()
        {
            Log.Info("Client " + Client.ID + ": logout of " + LogoutRequest.AccountName);
            // Only this account is removed; any other account logged in on the same connection
            // stays.
            Client.AuthContext.Remove(LogoutRequest.AccountName);
            return new ACK(Request.ID, ResponseCode.Success);
        }
    }
}
