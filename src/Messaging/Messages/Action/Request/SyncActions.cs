using System;
using System.Linq;
using SyncLib.Database;
using SyncLib.Ioc;
using SyncLib.Messaging.Enum;
using SyncLib.Messaging.Messages.Events.Handlers;
using SyncLib.Replica;
using SyncLib.Syncing;
using Unity;
using Req = SyncLib.Messaging.Messages.Request;
using Res = SyncLib.Messaging.Messages.Response;

namespace SyncLib.Messaging.Messages.Action.Request
{
    /// <summary>
    /// Starts the server's side of a sync: the location's replica of the workspace, registered under a new SyncID
    /// </summary>
    public class SyncRequest : RequestAction
    {
        /// <summary>
        /// The lock is static, so it is shared by every client and every workspace.
        /// </summary>
        private static readonly object _Syncroot = new object();

        private Req.SyncRequest SyncRequestMessage;

        public SyncRequest(SyncClient pClient, Req.SyncRequest pMessage) : base(pClient, pMessage)
        { SyncRequestMessage = pMessage; }

        public override ResponseMessage Start()
        {
            string workspace = SyncRequestMessage.WorkspaceName;
            var accounts = Client.AuthContext.GetAccounts();
            using (var uow = SynclibContainer.Get().Resolve<IDataOwnageUnitOfWork>())
            {
                // Access is checked on the workspace root for all of the client's accounts, before
                // the lock is taken.
                if (!uow.Acls.HasAccessOnWorkspace(workspace, accounts, "", RequiredAccess.ReadOnly))
                    return Refuse("No read access on workspace " + workspace);
            }
            // Checking for a running sync and adding the new one under the same lock stops two
            // requests from both finding none.
            lock (_Syncroot)
            {
                // one sync of a workspace at a time: a location's ClearEvents would remove the events another's sync adds
                var running = SyncManager.Get(workspace).FirstOrDefault();
                if (running != null)
                    return Refuse("Location " + running.Client.ClientInfo.ID + " is already syncing workspace " + workspace);
                var local = SynclibContainer.Get().Resolve<ILocalReplicaFactory>().GetReplica(workspace, Client.ClientInfo.ID, accounts);
                // The new SyncID keys the sync in SyncManager and is handed to the client for its
                // later requests.
                var syncID = Guid.NewGuid();
                SyncManager.Add(new Syncing.Sync(syncID.ToString(), Client, local, new MessagingReplica(Client, workspace, syncID, local.SyncTimers)));
                Log.Info("Client " + Client.ID + ": sync " + syncID + " of " + workspace + " started");
                return new Res.SyncRequest(Request.ID, ResponseCode.Success, syncID.ToString(), true, null);
            }
        }

        private ResponseMessage Refuse(string pReason)
        {
            Log.Info("Client " + Client.ID + ": sync refused: " + pReason);
            // A refusal still carries ResponseCode.Success; the caller must read the false flag
            // and the reason, not the code.
            return new Res.SyncRequest(Request.ID, ResponseCode.Success, null, false, pReason);
        }
    }

    public class GetNewEvents : SyncAction<Req.GetNewEvents>
    {
        public GetNewEvents(SyncClient pClient, Req.GetNewEvents pRequest) : base(pClient, pRequest) { }

        /// <summary>
        /// Sync-level requests check read-only access on the workspace root ("") rather than on any
        /// one path.
        /// </summary>
        protected override bool Authorize() => LocalReplica.HasAccess("", RequiredAccess.ReadOnly);

        protected override ResponseMessage Run() =>
            new Res.GetNewEvents(Request.ID, ResponseCode.Success, LocalReplica.GetNewEvents()) { SyncDstamp = DateTime.Now };
    }

    public class FullSyncRequired : SyncAction<Req.FullSyncRequired>
    {
        public FullSyncRequired(SyncClient pClient, Req.FullSyncRequired pRequest) : base(pClient, pRequest) { }

        protected override bool Authorize() => LocalReplica.HasAccess("", RequiredAccess.ReadOnly);

        protected override ResponseMessage Run()
        {
            var required = LocalReplica.FullSyncRequired();
            return new Res.FullSyncRequired(Request.ID, ResponseCode.Success, required.Item1, required.Item2);
        }
    }

    public class ClearEvents : SyncAction<Req.ClearEvents>
    {
        public ClearEvents(SyncClient pClient, Req.ClearEvents pRequest) : base(pClient, pRequest) { }

        protected override bool Authorize() => LocalReplica.HasAccess("", RequiredAccess.ReadOnly);

        protected override ResponseMessage Run()
        {
            LocalReplica.ClearEvents();
            return new Res.ACK(Request.ID, ResponseCode.Success);
        }
    }

    public class UpdateArchive : SyncAction<Req.UpdateArchive>
    {
        public UpdateArchive(SyncClient pClient, Req.UpdateArchive pRequest) : base(pClient, pRequest) { }

        protected override bool Authorize() => LocalReplica.HasAccess("", RequiredAccess.ReadOnly);

        protected override ResponseMessage Run()
        {
            LocalReplica.IndexFullArchive();
            return new Res.ACK(Request.ID, ResponseCode.Success);
        }
    }

    /// <summary>
    /// Ends the sync: keeps its time, closes the replica and tells the workspace's subscribers when it changed
    /// </summary>
    public class SyncReport : SyncAction<Req.SyncReport>
    {
        public SyncReport(SyncClient pClient, Req.SyncReport pRequest) : base(pClient, pRequest) { }

        protected override bool Authorize() => LocalReplica.HasAccess("", RequiredAccess.ReadOnly);

        protected override ResponseMessage Run()
        {
            // The elapsed time is taken before the timers change, so it measures the gap since the
            // previous sync.
            double seconds = (DateTime.Now - LocalReplica.SyncTimers.LastSyncDstampFromDatabase).TotalSeconds;
            // The timers move only when the request asks for it; a full sync also moves the
            // full-sync time.
            if (Request.UpdateTimers)
            {
                LocalReplica.SyncTimers.LastSyncDstampFromDatabase = DateTime.Now;
                if (Request.SyncType == SyncType.FullSync)
                    LocalReplica.SyncTimers.LastFullSyncDstampFromDatabase = DateTime.Now;
            }
            // Removing the sync first frees the workspace, so a new SyncRequest for it is no
            // longer refused.
            SyncManager.Remove(SyncInfo);
            Log.Info("Client " + Client.ID + ": sync " + Request.TaskID + " of " + LocalReplica.WorkspaceName + " ended: " + Request.SyncResult);
            if (LocalReplica is WorkspaceReplica workspace && workspace.WorkspaceChanged)
                SubscriptionHandler.GetHandler<WorkspaceUpdatedHandler>(MessageName.WorkspaceUpdated)
                    .Notify(new Events.Event.WorkspaceUpdated(LocalReplica.WorkspaceName, "", Client.ClientInfo.ID));
            // The replica is closed last, because the notify step above still reads its
            // WorkspaceName.
            LocalReplica.Close(false);
            return new Res.SyncReport(Request.ID, ResponseCode.Success, seconds);
        }
    }
}
