using System;
using System.Collections.Generic;
using SyncLib.Database;
using SyncLib.Messaging;
using SyncLib.Syncing;
using Req = SyncLib.Messaging.Messages.Request;
using Res = SyncLib.Messaging.Messages.Response;

namespace SyncLib.Replica
{
    /// <summary>
    /// The replica at the other end of a connection, reached by request messages
    /// </summary>
    public class MessagingReplica : RemoteReplica
    {
        public MessagingReplica(ISyncClient pClient, string pWorkspaceName, ISyncTimerComponent pSyncTimers)
            : base(pClient, pWorkspaceName)
        {
            SyncTimers = pSyncTimers;
        }

        public MessagingReplica(ISyncClient pClient, string pWorkspaceName, Guid pSyncID, ISyncTimerComponent pSyncTimers)
            : base(pClient, pWorkspaceName, pSyncID)
        {
            SyncTimers = pSyncTimers;
        }

        public override Tuple<bool, string> FullSyncRequired()
        {
            var response = Client.Request<Res.FullSyncRequired>(new Req.FullSyncRequired(SyncID, WorkspaceName), SyncCancellationToken).Result;
            return new Tuple<bool, string>(response.Required, response.Reason);
        }

        /// <summary>
        /// The other side's events; the time of the other side is kept as the SyncDstamp of the timers
        /// </summary>
        public override List<Event> GetNewEvents()
        {
            var response = Client.Request<Res.GetNewEvents>(new Req.GetNewEvents(SyncID, WorkspaceName), SyncCancellationToken).Result;
            if (SyncTimers != null)
                SyncTimers.SyncDstamp = response.SyncDstamp;
            return response.Events ?? new List<Event>();
        }

        public override List<INodeInfo> GetNodes(string pRelativePath)
        {
            return Client.Request<Res.GetNodes>(new Req.GetNodes(SyncID, pRelativePath, WorkspaceName), SyncCancellationToken).Result.GetNodeInfos();
        }
    }
}
