/*
 * Response listing node infos wrapped as JsonNodeInfo, plus a FullSyncDstamp. GetNodeInfos hands
 * the nodes back as INodeInfo.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SyncLib.Database;
using SyncLib.Messaging.Enum;
using SyncLib.Node;

namespace SyncLib.Messaging.Messages.Response
{
    public class GetNodes : ResponseMessage
    {
        public GetNodes(Guid pID, ResponseCode pStatus) : base(pID, pStatus)
        {
            Nodes = new List<JsonNodeInfo>();
        }

        [JsonConstructor]
        public GetNodes(Guid pID, ResponseCode pStatus, List<INodeInfo> pNodes) : base(pID, pStatus)
        {
            Nodes = new List<JsonNodeInfo>();
            // A null list leaves Nodes empty. Elements are not cast to a concrete type here, so
            // any INodeInfo implementation is accepted.
            if (pNodes != null)
            {
                foreach (var node in pNodes)
                {
                    Nodes.Add(new JsonNodeInfo(node));
                }
            }
        }

        [DataMember]
        public List<JsonNodeInfo> Nodes { get; set; }

        /// <summary>
        /// Neither constructor sets this value, and JSON may carry it as null.
        /// </summary>
        [JsonProperty(Required = Required.AllowNull)]
        public DateTime FullSyncDstamp { get; set; }

        public List<INodeInfo> GetNodeInfos()
        {
            // Returns a fresh list over the same JsonNodeInfo objects.
            return new List<INodeInfo>(Nodes.ToArray());
        }
    }
}
