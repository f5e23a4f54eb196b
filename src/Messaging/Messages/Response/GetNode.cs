/*
 * Response carrying one node's info as a JsonNodeInfo. Unlike the file and directory node
 * responses, it does not copy the constructor's Guid into TaskID.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
using SyncLib.Database;
using SyncLib.Messaging.Enum;
using SyncLib.Node;

namespace SyncLib.Messaging.Messages.Response
{
    public class GetNode : ResponseMessage
    {
        public GetNode(Guid pID, ResponseCode pStatus) : base(pID, pStatus)
        {
        }

        [JsonConstructor]
        public GetNode(Guid pID, ResponseCode pStatus, INodeInfo pNode) : base(pID, pStatus)
        {
            // A null node leaves Node null.
            if (pNode != null)
            {
                Node = new JsonNodeInfo(pNode);
            }
        }

        [DataMember]
        public JsonNodeInfo Node { get; set; }
    }
}
