using SyncLib.Messaging.Tasks;

namespace SyncLib.Messaging.Messages.Action
{
    /// <summary>
    /// Common base for actions run in response to a received message. Event and notification
    /// actions pass their messages here too, so those message types must be RequestMessage
    /// subclasses.
    /// </summary>
    public abstract class BaseAction : Base
    {
        /// <summary>
        ///     Message that was received from the client to trigger this action
        /// </summary>
        protected RequestMessage Request { get; private set; }

        /// <summary>
        ///     Client connection
        /// </summary>
        protected SyncClient Client { get; private set; }

        /// <summary>
        ///     Base class for an action, assigns the internal variables
        /// </summary>
        /// <param name="pClient">Client object</param>
        /// <param name="pRequest">Message received</param>
        public BaseAction(SyncClient pClient, RequestMessage pRequest)
        {
            // Both setters are private, so the client and the message are fixed once the action is
            // built.
            Client = pClient;
            Request = pRequest;
        }
    }
}
