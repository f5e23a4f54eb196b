/*
 * Response carrying one directory node wrapped as a RemoteDirectoryNode. Node stays null when the
 * short constructor is used or when the node passed in is null.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
using SyncLib.Database;
using SyncLib.Messaging.Enum;
using SyncLib.Node;

namespace SyncLib.Messaging.Messages.Response
{
    public class GetDirectoryNode : ResponseMessage
    {
        public GetDirectoryNode(Guid pID, ResponseCode pStatus) : base(pID, pStatus)
        {
        }

        [JsonConstructor]
        public GetDirectoryNode(Guid pTaskID, ResponseCode pStatus, IDirectoryNode pNode) : base(pTaskID, pStatus)
        {
            // The same Guid is passed to the base constructor and also assigned to TaskID.
            TaskID = pTaskID;
            if (pNode != null)
            {
                Node = new RemoteDirectoryNode(pNode);
            }
        }

        [DataMember]
        public RemoteDirectoryNode Node { get; set; }
    }
}
