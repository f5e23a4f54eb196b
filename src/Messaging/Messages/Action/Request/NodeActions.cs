using SyncLib.Messaging.Enum;
using Req = SyncLib.Messaging.Messages.Request;
using Res = SyncLib.Messaging.Messages.Response;

namespace SyncLib.Messaging.Messages.Action.Request
{
    /// <summary>
    /// The node lookups of a sync, answered from the replica of the sync on this side
    /// </summary>
    public class GetNode : SyncAction<Req.GetNode>
    {
        public GetNode(SyncClient pClient, Req.GetNode pRequest) : base(pClient, pRequest) { }

        /// <summary>
        /// Lookups only read, so every action in this file asks for read-only access on the
        /// requested path.
        /// </summary>
        protected override bool Authorize() => LocalReplica.HasAccess(Request.RelativePath, RequiredAccess.ReadOnly);

        /// <summary>
        /// The replica's answer is sent back as it is, under Success; no FileNotFound is raised
        /// here.
        /// </summary>
        protected override ResponseMessage Run() => new Res.GetNode(Request.ID, ResponseCode.Success, LocalReplica.GetNode(Request.RelativePath));
    }

    public class NodeExists : SyncAction<Req.NodeExists>
    {
        public NodeExists(SyncClient pClient, Req.NodeExists pRequest) : base(pClient, pRequest) { }

        protected override bool Authorize() => LocalReplica.HasAccess(Request.RelativePath, RequiredAccess.ReadOnly);

        /// <summary>
        /// Existence is answered as a value, so a missing path is a normal result here, not an
        /// error.
        /// </summary>
        protected override ResponseMessage Run() => new Res.NodeExists(Request.ID, ResponseCode.Success, LocalReplica.NodeExists(Request.RelativePath));
    }

    /// <summary>
    /// GetNodes, GetFiles and GetDirectories differ only in which replica listing is sent back.
    /// </summary>
    public class GetNodes : SyncAction<Req.GetNodes>
    {
        public GetNodes(SyncClient pClient, Req.GetNodes pRequest) : base(pClient, pRequest) { }

        protected override bool Authorize() => LocalReplica.HasAccess(Request.RelativePath, RequiredAccess.ReadOnly);

        protected override ResponseMessage Run() => new Res.GetNodes(Request.ID, ResponseCode.Success, LocalReplica.GetNodes(Request.RelativePath));
    }

    public class GetFiles : SyncAction<Req.GetFiles>
    {
        public GetFiles(SyncClient pClient, Req.GetFiles pRequest) : base(pClient, pRequest) { }

        protected override bool Authorize() => LocalReplica.HasAccess(Request.RelativePath, RequiredAccess.ReadOnly);

        protected override ResponseMessage Run() => new Res.GetFiles(Request.ID, ResponseCode.Success, LocalReplica.GetFiles(Request.RelativePath));
    }

    public class GetDirectories : SyncAction<Req.GetDirectories>
    {
        public GetDirectories(SyncClient pClient, Req.GetDirectories pRequest) : base(pClient, pRequest) { }

        protected override bool Authorize() => LocalReplica.HasAccess(Request.RelativePath, RequiredAccess.ReadOnly);

        protected override ResponseMessage Run() => new Res.GetDirectories(Request.ID, ResponseCode.Success, LocalReplica.GetDirectories(Request.RelativePath));
    }

    public class GetFileNode : SyncAction<Req.GetFileNode>
    {
        public GetFileNode(SyncClient pClient, Req.GetFileNode pRequest) : base(pClient, pRequest) { }

        protected override bool Authorize() => LocalReplica.HasAccess(Request.RelativePath, RequiredAccess.ReadOnly);

        /// <summary>
        /// Unlike FileDataRequest, this action does not check for a missing file before answering.
        /// </summary>
        protected override ResponseMessage Run() => new Res.GetFileNode(Request.ID, ResponseCode.Success, LocalReplica.GetFileNode(Request.RelativePath));
    }

    public class GetDirectoryNode : SyncAction<Req.GetDirectoryNode>
    {
        public GetDirectoryNode(SyncClient pClient, Req.GetDirectoryNode pRequest) : base(pClient, pRequest) { }

        protected override bool Authorize() => LocalReplica.HasAccess(Request.RelativePath, RequiredAccess.ReadOnly);

        protected override ResponseMessage Run() => new Res.GetDirectoryNode(Request.ID, ResponseCode.Success, LocalReplica.GetDirectoryNode(Request.RelativePath));
    }
}
