/*
 * Carries out replica operations by sending each one as a request through the sync client and
 * blocking until the response arrives. Every request except SyncRequest carries the sync ID, so
 * SyncRequest must succeed first unless the second constructor supplied the ID. Large signatures
 * and deltas arrive in numbered parts that are fetched in a loop and appended into one object. The
 * class stays abstract and leaves FullSyncRequired, GetNewEvents and GetNodes to subclasses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SyncLib.Database;
using SyncLib.Messaging;
using SyncLib.Messaging.Messages.Request;
using SyncLib.Messaging.Messages.Response;
using SyncLib.Syncing;
using NomadeskLibrsync.NomadeskFile;
using Req = SyncLib.Messaging.Messages.Request;
using Res = SyncLib.Messaging.Messages.Response;

namespace SyncLib.Replica
{
    public abstract class RemoteReplica : Replica, IRemoteReplica
    {
        protected SyncLib.Messaging.ISyncClient Client { get; set; }
        /// <summary>
        /// Keeps its default value until SyncRequest is allowed or the second constructor sets it.
        /// </summary>
        public Guid SyncID { get; private set; }
        public RemoteReplica(SyncLib.Messaging.ISyncClient pClient, string pWorkspaceName)
        {
            Client = pClient;
            WorkspaceName = pWorkspaceName;

        }
        public RemoteReplica(SyncLib.Messaging.ISyncClient pClient, string pWorkspaceName, Guid pSyncID)
        {
            Client = pClient;
            WorkspaceName = pWorkspaceName;
            SyncID = pSyncID;
        }
        public override void ClearEvents()
        {
            // Each call here blocks on Wait before reading Result, so the calling thread stays
            // busy until the server answers.
            Client.Request<ACK>(new ClearEvents(SyncID), SyncCancellationToken).Wait();
        }
        /// <summary>
        /// Returns (true, sync ID) and records the parsed ID when the server allows the sync, or
        /// (false, reason) with SyncID left unchanged; Guid.Parse throws FormatException if the
        /// returned ID is not a GUID.
        /// </summary>
        public override Tuple<bool, string> SyncRequest()
        {
            var request = Client.Request<Res.SyncRequest>(new Req.SyncRequest(WorkspaceName), SyncCancellationToken);
            request.Wait();

            if (request.Result.Allowed)
            {
                SyncID = Guid.Parse(request.Result.SyncID);
                return new Tuple<bool, string>(request.Result.Allowed, request.Result.SyncID);
            }
            else
                return new Tuple<bool, string>(request.Result.Allowed, request.Result.Reason);
        }
        public override INodeInfo GetNode(string pRelativePath)
        {
            var request = Client.Request<Res.GetNode>(new Req.GetNode(SyncID, pRelativePath, WorkspaceName), SyncCancellationToken);
            request.Wait();
            return request.Result.Node;
        }
        public override bool NodeExists(string pRelativePath)
        {
            var request = Client.Request<Res.NodeExists>(new Req.NodeExists(SyncID, pRelativePath, WorkspaceName), SyncCancellationToken);
            request.Wait();
            return request.Result.Exist;
        }
        public override void IndexFullArchive()
        {
            Client.Request<ACK>(new UpdateArchive(SyncID, WorkspaceName), SyncCancellationToken).Wait();
        }
        public override void Delete(string pRelativePath, NodeType pNodeType)
        {
            // Unlike most calls here, the wait itself also takes the token, so cancelling can end
            // the wait and not just the request.
            Client.Request<ACK>(new Delete(SyncID, pRelativePath, pNodeType, WorkspaceName), SyncCancellationToken).Wait(SyncCancellationToken);
        }
        /// <summary>
        /// Cancellation follows the other replica's token, not this one's; UpdateFile and both
        /// UpdateFileRsync overloads do the same.
        /// </summary>
        public override void AddFile(IFileNode pNode, IReplica pRemoteReplica, Action LoadCompleted = null)
        {
            Client.Request<ACK>(new AddFile(SyncID, pNode, WorkspaceName), pRemoteReplica.SyncCancellationToken).Wait();
        }
        public override void UpdateFile(IFileNode pNode, IReplica pRemoteReplica, Action LoadCompleted = null)
        {
            Client.Request<ACK>(new UpdateFile(SyncID, pNode, WorkspaceName), pRemoteReplica.SyncCancellationToken).Wait();
        }
        /// <summary>
        /// Sends only the node, unlike the override below that also carries a delta.
        /// </summary>
        public void UpdateFileRsync(IFileNode pNode, IReplica pRemoteReplica, Action LoadCompleted = null)
        {
            Client.Request<ACK>(new UpdateFileRsync(SyncID, pNode, WorkspaceName), pRemoteReplica.SyncCancellationToken).Wait();
        }
        public override void UpdateFileRsync(IFileNode pNode, IReplica pRemoteReplica, NmdFileDelta delta, Action LoadCompleted = null)
        {
            // Only the raw Delta of the given delta object travels with the node.
            Client.Request<ACK>(new UpdateFileRsyncWithDelta(SyncID, pNode, delta.Delta, WorkspaceName), pRemoteReplica.SyncCancellationToken).Wait();
        }
        public override void AddDirectory(IDirectoryNode pNode)
        {
            Client.Request<ACK>(new AddDirectory(SyncID, pNode, WorkspaceName), SyncCancellationToken).Wait(SyncCancellationToken);
        }
        public override List<IFileNode> GetFiles(string pRelativePath)
        {
            var request = Client.Request<Res.GetFiles>(new Req.GetFiles(SyncID, pRelativePath, WorkspaceName), SyncCancellationToken);
            request.Wait();
            return request.Result.GetFileNodes();
        }
        public override List<IDirectoryNode> GetDirectories(string pRelativePath)
        {
            var request = Client.Request<Res.GetDirectories>(new Req.GetDirectories(SyncID, pRelativePath, WorkspaceName), SyncCancellationToken);
            request.Wait();

            return request.Result.GetDirectoryNodes();
        }
        public override IFileNode GetFileNode(string pRelativePath)
        {
            var request = Client.Request<Res.GetFileNode>(new Req.GetFileNode(SyncID, pRelativePath, WorkspaceName), SyncCancellationToken);
            request.Wait();
            return request.Result.Node;
        }

        public override IDirectoryNode GetDirectoryNode(string pRelativePath)
        {
            var request = Client.Request<Res.GetDirectoryNode>(new Req.GetDirectoryNode(SyncID, pRelativePath, WorkspaceName), SyncCancellationToken);
            request.Wait();
            return request.Result.Node;
        }
        public override void UpdateNode(INodeInfo pNode)
        {
            Client.Request<ACK>(new UpdateNode(SyncID, pNode, WorkspaceName), SyncCancellationToken).Wait();
        }
        /// <summary>
        /// Returns the bytes the server sends for the given range of the node's relative path; the
        /// start and end are passed on unchanged.
        /// </summary>
        public override byte[] GetFile(IFileNode pNode, long pStartByte, long pEndByte)
        {
            var request = Client.Request<Res.FileDataRequest>(new Req.FileDataRequest(SyncID, pNode.RelativePath, pStartByte, pEndByte, WorkspaceName), SyncCancellationToken);
            request.Wait();
            return request.Result.Data;
        }

        public override void EventHandled(Event @event) { }
        public double SyncReport(bool pUpdateTimers, SyncResult pSyncResult, SyncType pSyncType)
        {
            // Sent with the default token, so SyncCancellationToken does not cancel it; the result
            // is the server's seconds since its last update.
            var syncResult = Client.Request<Res.SyncReport>(new Req.SyncReport(SyncID, WorkspaceName, pUpdateTimers, pSyncResult, pSyncType), default(CancellationToken));
            syncResult.Wait();
            return syncResult.Result.SecondsSinceLastUpdate;
        }
        /// <summary>
        /// Paged fetch: total_parts starts at 1 so one request is always made, then each reply
        /// resets it. If the first reply says TotalParts is 3, parts 0, 1 and 2 are requested and
        /// appended in order; a reply of 0 or 1 stops after one request. The part size is the rsync
        /// configuration's TransitionChunkSize, read on every request.
        /// </summary>
        public override NmdFileSignature GetFileSignature(string pRelativePath)
        {
            int offset = 0;
            int total_parts = 1;
            NmdFileSignature result = new NmdFileSignature();
            do
            {
                var response = Client.Request<Res.GetFileSignature>(new Req.GetFileSignature(SyncID, pRelativePath, offset,NomadeskLibrsync.RSyncConfigurations.Instance.GetConfig(NomadeskLibrsync.RSyncConfigurationKeys.SimpleRSyncEnabled).TransitionChunkSize), default(CancellationToken));
                response.Wait();
                var signature = response.Result;
                result.Append(signature.Signature);
                total_parts = signature.TotalParts;
                offset += 1;
            } while (offset < total_parts);
            return result;
        }

        /// <summary>
        /// Pages the same way as GetFileSignature but asks for a delta without sending a signature;
        /// it is not an override of Replica.
        /// </summary>
        public NmdFileDelta GetFileDelta(string pRelativePath)
        {
            int offset = 0;
            int total_parts = 1;
            NmdFileDelta result = new NmdFileDelta();
            do
            {
                var response = Client.Request<Res.GetFileDelta>(new GetFileDeltaUnsigned(SyncID, pRelativePath, offset, NomadeskLibrsync.RSyncConfigurations.Instance.GetConfig(NomadeskLibrsync.RSyncConfigurationKeys.SimpleRSyncEnabled).TransitionChunkSize), default(CancellationToken));
                response.Wait();
                var delta = response.Result;
                result.Append(delta.Delta);
                total_parts = delta.TotalParts;
                offset += 1;
            } while (offset < total_parts);
            return result;
        }
        /// <summary>
        /// Pages like GetFileSignature, sending the whole signature with every part request and
        /// appending each returned Delta chunk.
        /// </summary>
        public override NmdFileDelta GetFileDelta(string pRelativePath, NmdFileSignature signature)
        {
            int offset = 0;
            int total_parts = 1;
            NmdFileDelta result = new NmdFileDelta();
            do
            {
                var response = Client.Request<Res.GetFileDelta>(new Req.GetFileDelta(SyncID, pRelativePath, signature.Signature, offset,NomadeskLibrsync.RSyncConfigurations.Instance.GetConfig(NomadeskLibrsync.RSyncConfigurationKeys.SimpleRSyncEnabled).TransitionChunkSize), default(CancellationToken));
                response.Wait();
                var delta = response.Result;
                result.Append(delta.Delta);
                total_parts = delta.TotalParts;
                offset += 1;
            } while (offset < total_parts);
            return result;
        }
    }
}
