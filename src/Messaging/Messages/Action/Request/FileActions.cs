using NomadeskLibrsync.NomadeskFile;
using SyncLib.Messaging.Enum;
using Req = SyncLib.Messaging.Messages.Request;
using Res = SyncLib.Messaging.Messages.Response;

namespace SyncLib.Messaging.Messages.Action.Request
{
    /// <summary>
    /// The changes of a sync, made on the replica of the sync on this side; file content is pulled
    /// from the other side through the sync's remote replica
    /// </summary>
    public class Delete : SyncAction<Req.Delete>
    {
        public Delete(SyncClient pClient, Req.Delete pRequest) : base(pClient, pRequest) { }

        /// <summary>
        /// Removing a node needs write access on its path, the same as every change in this file.
        /// </summary>
        protected override bool Authorize() => LocalReplica.HasAccess(Request.RelativePath, RequiredAccess.ReadWrite);

        protected override ResponseMessage Run()
        {
            LocalReplica.Delete(Request.RelativePath, Request.NodeType);
            return new Res.ACK(Request.ID, ResponseCode.Success);
        }
    }

    public class AddFile : SyncAction<Req.AddFile>
    {
        public AddFile(SyncClient pClient, Req.AddFile pRequest) : base(pClient, pRequest) { }

        protected override bool Authorize() => LocalReplica.HasAccess(Request.Node.RelativePath, RequiredAccess.ReadWrite);

        protected override ResponseMessage Run()
        {
            // The content is pulled through RemoteReplica; the message carries only the node.
            LocalReplica.AddFile(Request.Node, RemoteReplica);
            return new Res.ACK(Request.ID, ResponseCode.Success);
        }
    }

    public class UpdateFile : SyncAction<Req.UpdateFile>
    {
        public UpdateFile(SyncClient pClient, Req.UpdateFile pRequest) : base(pClient, pRequest) { }

        protected override bool Authorize() => LocalReplica.HasAccess(Request.Node.RelativePath, RequiredAccess.ReadWrite);

        protected override ResponseMessage Run()
        {
            LocalReplica.UpdateFile(Request.Node, RemoteReplica);
            return new Res.ACK(Request.ID, ResponseCode.Success);
        }
    }

    /// <summary>
    /// The delta was left with the other side, which is asked for it in parts
    /// </summary>
    public class UpdateFileRsync : SyncAction<Req.UpdateFileRsync>
    {
        public UpdateFileRsync(SyncClient pClient, Req.UpdateFileRsync pRequest) : base(pClient, pRequest) { }

        protected override bool Authorize() => LocalReplica.HasAccess(Request.Node.RelativePath, RequiredAccess.ReadWrite);

        protected override ResponseMessage Run()
        {
            // The delta is pulled from the other side first and then applied to this side's file.
            var delta = RemoteReplica.GetFileDelta(Request.Node.RelativePath);
            LocalReplica.UpdateFileRsync(Request.Node, RemoteReplica, delta);
            return new Res.ACK(Request.ID, ResponseCode.Success);
        }
    }

    public class UpdateFileRsyncWithDelta : SyncAction<Req.UpdateFileRsyncWithDelta>
    {
        public UpdateFileRsyncWithDelta(SyncClient pClient, Req.UpdateFileRsyncWithDelta pRequest) : base(pClient, pRequest) { }

        protected override bool Authorize() => LocalReplica.HasAccess(Request.Node.RelativePath, RequiredAccess.ReadWrite);

        protected override ResponseMessage Run()
        {
            // The delta comes inside the request, so there is no round trip to the other side.
            LocalReplica.UpdateFileRsync(Request.Node, RemoteReplica, new NmdFileDelta(Request.Delta));
            return new Res.ACK(Request.ID, ResponseCode.Success);
        }
    }

    public class AddDirectory : SyncAction<Req.AddDirectory>
    {
        public AddDirectory(SyncClient pClient, Req.AddDirectory pRequest) : base(pClient, pRequest) { }

        protected override bool Authorize() => LocalReplica.HasAccess(Request.Node.RelativePath, RequiredAccess.ReadWrite);

        protected override ResponseMessage Run()
        {
            LocalReplica.AddDirectory(Request.Node);
            return new Res.ACK(Request.ID, ResponseCode.Success);
        }
    }

    /// <summary>
    /// The message carries the node's attributes; a file's times are asked from the other side
    /// </summary>
    public class UpdateNode : SyncAction<Req.UpdateNode>
    {
        public UpdateNode(SyncClient pClient, Req.UpdateNode pRequest) : base(pClient, pRequest) { }

        protected override bool Authorize() => LocalReplica.HasAccess(Request.Node.RelativePath, RequiredAccess.ReadWrite);

        protected override ResponseMessage Run()
        {
            // For a file, the attributes stored are those the other side returns, not those in the
            // message; a directory takes the message's node.
            if (Request.Node.Type == NodeType.File)
                LocalReplica.UpdateNode(RemoteReplica.GetFileNode(Request.Node.RelativePath));
            else
                LocalReplica.UpdateNode(Request.Node);
            return new Res.ACK(Request.ID, ResponseCode.Success);
        }
    }

    public class FileDataRequest : SyncAction<Req.FileDataRequest>
    {
        public FileDataRequest(SyncClient pClient, Req.FileDataRequest pRequest) : base(pClient, pRequest) { }

        protected override bool Authorize() => LocalReplica.HasAccess(Request.RelativePath, RequiredAccess.ReadOnly);

        protected override ResponseMessage Run()
        {
            var node = LocalReplica.GetFileNode(Request.RelativePath);
            // A missing file raises FileNotFound instead of handing a null node to GetFile.
            if (node == null)
                throw new SyncException(ResponseCode.FileNotFound, Request.RelativePath);
            // StartByte and StopByte are passed through unchanged, so the range is whatever the
            // replica makes of them.
            return new Res.FileDataRequest(Request.ID, ResponseCode.Success, LocalReplica.GetFile(node, Request.StartByte, Request.StopByte));
        }
    }
}
