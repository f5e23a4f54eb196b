/*
 * Response listing file nodes. The nodes are held as RemoteFileNode objects in the serialized
 * Files list, and GetFileNodes returns them to callers as IFileNode.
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
    public class GetFiles : ResponseMessage
    {
        public GetFiles(Guid pID, ResponseCode pStatus) : base(pID, pStatus)
        {
            Files = new List<RemoteFileNode>();
        }

        [JsonConstructor]
        public GetFiles(Guid pTaskID, ResponseCode pStatus, List<IFileNode> pNodes) : base(pTaskID, pStatus)
        {
            TaskID = pTaskID;
            Files = new List<RemoteFileNode>();
            // A null list leaves Files empty rather than null.
            if (pNodes != null)
            {
                // Each element is cast to FileNode, so any other IFileNode implementation in the
                // list throws InvalidCastException.
                foreach (FileNode node in pNodes)
                {
                    Files.Add(new RemoteFileNode(node));
                }
            }
        }

        [DataMember]
        public List<RemoteFileNode> Files { get; set; }

        public List<IFileNode> GetFileNodes()
        {
            // Returns a new list over the same node objects, so changes to the list itself do not
            // reach Files.
            return new List<IFileNode>(Files.ToArray());
        }
    }
}
