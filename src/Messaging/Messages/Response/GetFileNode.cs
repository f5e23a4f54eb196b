/*
 * Response carrying one file node wrapped as a RemoteFileNode. Node stays null when no node is
 * given or when the short constructor is used.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
using SyncLib.Database;
using SyncLib.Messaging.Enum;
using SyncLib.Node;

namespace SyncLib.Messaging.Messages.Response
{
    public class GetFileNode : ResponseMessage
    {
        public GetFileNode(Guid pID, ResponseCode pStatus) : base(pID, pStatus)
        {
        }

        [JsonConstructor]
        public GetFileNode(Guid pTaskID, ResponseCode pStatus, IFileNode pNode) : base(pTaskID, pStatus)
        {
            // The Guid given to the base constructor is also assigned to TaskID.
            TaskID = pTaskID;
            if (pNode != null)
            {
                Node = new RemoteFileNode(pNode);
            }
        }

        [DataMember]
        public RemoteFileNode Node { get; set; }
    }
}
