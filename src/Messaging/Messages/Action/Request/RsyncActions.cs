using System;
using NomadeskLibrsync;
using NomadeskLibrsync.NomadeskFile;
using SyncLib.Messaging.Enum;
using Req = SyncLib.Messaging.Messages.Request;
using Res = SyncLib.Messaging.Messages.Response;

namespace SyncLib.Messaging.Messages.Action.Request
{
    internal static class Parts
    {
        /// <summary>
        /// Part pPart of pData cut in parts of pChunkSize bytes; pTotal is the number of parts (at least one)
        /// </summary>
        internal static byte[] Get(byte[] pData, int pPart, int pChunkSize, out int pTotal)
        {
            // pTotal is at least one, so an empty array still counts as a single, empty part.
            // Example: 10 bytes with pChunkSize 4 gives pTotal 3.
            pTotal = Math.Max(1, (int)Math.Ceiling(pData.Length / (double)pChunkSize));
            // A part past the end starts at the array's length, so it comes back empty instead of
            // throwing. Example: part 5 of 10 bytes in chunks of 4 starts at 10.
            int start = Math.Min(pData.Length, pPart * pChunkSize);
            // The last part is cut short to the bytes that remain. Example: part 2 of 10 bytes in
            // chunks of 4 is bytes 8 and 9.
            return pData.AsSpan(start, Math.Min(pChunkSize, pData.Length - start)).ToArray();
        }
    }

    /// <summary>
    /// The signature of a file: the one left in the cache for the other side to pull, else this side's file
    /// </summary>
    public class GetFileSignature : SyncAction<Req.GetFileSignature>
    {
        public GetFileSignature(SyncClient pClient, Req.GetFileSignature pRequest) : base(pClient, pRequest) { }

        protected override bool Authorize() => LocalReplica.HasAccess(Request.RelativePath, RequiredAccess.ReadOnly);

        protected override ResponseMessage Run()
        {
            // A signature cached for this path wins over one computed from this side's file.
            var signature = NmdFileSignatureCache.Instance.GetFromCache(Request.RelativePath) ?? LocalReplica.GetFileSignature(Request.RelativePath);
            // Only the requested part is sent, and total tells the other side how many more
            // requests it needs.
            byte[] part = Parts.Get(signature.Signature, Request.Part, Request.ChunkSize, out int total);
            return new Res.GetFileSignature(Request.ID, part, total, ResponseCode.Success);
        }
    }

    /// <summary>
    /// The delta of this side's file against the signature the request carries
    /// </summary>
    public class GetFileDelta : SyncAction<Req.GetFileDelta>
    {
        public GetFileDelta(SyncClient pClient, Req.GetFileDelta pRequest) : base(pClient, pRequest) { }

        protected override bool Authorize() => LocalReplica.HasAccess(Request.RelativePath, RequiredAccess.ReadOnly);

        protected override ResponseMessage Run()
        {
            // The delta is built against the signature the other side sent, so it turns that
            // side's file into this side's.
            var delta = LocalReplica.GetFileDelta(Request.RelativePath, new NmdFileSignature(Request.Signature));
            byte[] part = Parts.Get(delta.Delta, Request.Part, Request.ChunkSize, out int total);
            return new Res.GetFileDelta(Request.ID, part, total, ResponseCode.Success);
        }
    }

    /// <summary>
    /// A delta without a signature in the request: the delta left in the cache for the other side to pull,
    /// else the delta of this side's file against the signature the other side left in its cache
    /// </summary>
    public class GetFileDeltaUnsigned : SyncAction<Req.GetFileDeltaUnsigned>
    {
        public GetFileDeltaUnsigned(SyncClient pClient, Req.GetFileDeltaUnsigned pRequest) : base(pClient, pRequest) { }

        protected override bool Authorize() => LocalReplica.HasAccess(Request.RelativePath, RequiredAccess.ReadOnly);

        protected override ResponseMessage Run()
        {
            // A cached delta is sent as is; only when none is cached is a signature fetched from
            // the other side, at the cost of an extra round trip.
            var delta = NmdFileDeltaCache.Instance.GetFromCache(Request.RelativePath)
                ?? LocalReplica.GetFileDelta(Request.RelativePath, RemoteReplica.GetFileSignature(Request.RelativePath));
            byte[] part = Parts.Get(delta.Delta, Request.Part, Request.ChunkSize, out int total);
            return new Res.GetFileDelta(Request.ID, part, total, ResponseCode.Success);
        }
    }
}
