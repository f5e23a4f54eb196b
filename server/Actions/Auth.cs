/*
 * Answers a client's Auth request. A name and token pair that SignInService rejects is logged and
 * ends the action with a SyncException carrying AuthenticationFailed. An accepted pair is
 * acknowledged with Success under the request's ID.
 */
using SyncLib.Messaging.Enum;
using SyncLib.Messaging.Messages.Response;
using SyncLib.Server;

namespace SyncLib.Messaging.Messages.Action.Request
{
    /// <summary>
    /// Adds the account to the connection's AuthContext when the sign-in service accepts its token
    /// </summary>
    public class Auth : RequestAction
    {
        private Messages.Request.Auth AuthRequest;

        public Auth(SyncClient pClient, Messages.Request.Auth pMessage) : base(pClient, pMessage)
        { AuthRequest = pMessage; }

        public override ResponseMessage Start()
        {
            if (!SignInService.Validate(AuthRequest.AccountName, AuthRequest.Token))
            {
                Log.Error("Client " + Client.ID + ": authentication failed for " + AuthRequest.AccountName);
                // The message is left empty, and per SyncException the other side is answered with
                // this response code.
                throw new SyncException(ResponseCode.AuthenticationFailed, "");
            }
            // The pair is added only after Validate has accepted it.
            Client.AuthContext.Add(AuthRequest.AccountName, AuthRequest.Token);
            Log.Info("Client " + Client.ID + ": authenticated " + AuthRequest.AccountName);
            return new ACK(Request.ID, ResponseCode.Success);
        }
    }
}
