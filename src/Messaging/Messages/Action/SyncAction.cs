using SyncLib.Messaging.Enum;
using SyncLib.Messaging.Tasks;
using SyncLib.Replica;
using SyncLib.Syncing;

namespace SyncLib.Messaging.Messages.Action
{
    /// <summary>
    ///     SyncAction: Base class for all task actions that relate to syncing
    /// </summary>
    public abstract class SyncAction<T> : RequestAction where T : RequestMessage
    {
        /// <summary>
        ///     Request for this action
        /// </summary>
        protected new T Request { get; private set; }

        /// <summary>
        ///     Sync for this action
        /// </summary>
        protected Sync SyncInfo { get; private set; }

        /// <summary>
        ///     Local Replica
        /// </summary>
        protected ILocalReplica LocalReplica { get { return SyncInfo.LocalReplica; } }

        /// <summary>
        ///     Remote Replica
        /// </summary>
        protected IRemoteReplica RemoteReplica { get { return SyncInfo.RemoteReplica; } }

        /// <summary>
        ///     SyncAction
        ///     Constructor to build a SyncAction
        /// </summary>
        /// <param name="pClient">Client object</param>
        /// <param name="pRequest">Message received</param>
        public SyncAction(SyncClient pClient, RequestMessage pRequest) : base(pClient, pRequest)
        {
            // The cast throws when the message is not a T, so each action accepts only its own
            // request type.
            Request = (T)pRequest;
            // The action can only be built while a sync with the request's TaskID is registered;
            // otherwise it fails with SyncNotFound before any subclass code runs.
            SyncInfo = SyncManager.Get(pRequest.TaskID);

            if (SyncInfo == null)
            {
                Log.Error("Sync  " + pRequest.TaskID + " not in progress");
                throw new SyncException(ResponseCode.SyncNotFound, "");
            }
        }

        /// <summary>
        /// Delegates to the two-argument constructor, so the same sync lookup and check apply.
        /// </summary>
        public SyncAction(SyncClient pClient, BaseTask pTask, RequestMessage pRequest) : this(pClient, pRequest)
        {
        }

        /// <summary>
        ///     Authorize for a sync action
        /// </summary>
        /// <returns>True if allowed for this task</returns>
        protected abstract bool Authorize();

        /// <summary>
        ///     Run the task
        /// </summary>
        /// <returns></returns>
        protected abstract ResponseMessage Run();

        /// <summary>
        ///     Start the sync task
        /// </summary>
        /// <returns></returns>
        public override ResponseMessage Start()
        {
            // Authorization is checked first, so Run never executes for a request that fails it.
            if (!Authorize())
            {
                Log.Error(Request.Name + ": UnAuthorized Request");
                throw new SyncException(ResponseCode.UnAuthorized, "");
            }
            var response = Run();
            // The response always carries the request's TaskID, whatever Run put there.
            response.TaskID = Request.TaskID;
            return response;
        }
    }
}
