/*
 * Abstract base for actions that answer a request: Start builds the response message.
 */
namespace SyncLib.Messaging.Messages.Action
{
    public abstract class RequestAction : BaseAction
    {
        public RequestAction(SyncClient pClient, RequestMessage pRequest) : base(pClient, pRequest) { }
        public abstract ResponseMessage Start();
    }
}
