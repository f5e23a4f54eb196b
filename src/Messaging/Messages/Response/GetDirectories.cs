/*
 * Response listing directory nodes. The nodes are held as RemoteDirectoryNode objects in the
 * serialized Directories list, and GetDirectoryNodes hands them back to callers as IDirectoryNode.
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
    public class GetDirectories : ResponseMessage
    {
        public GetDirectories(Guid pID, ResponseCode pStatus) : base(pID, pStatus)
        {
            Directories = new List<RemoteDirectoryNode>();
        }

        /// <summary>
        /// This is the constructor marked for JSON. A null list leaves Directories empty rather
        /// than null.
        /// </summary>
        [JsonConstructor]
        public GetDirectories(Guid pTaskID, ResponseCode pStatus, List<IDirectoryNode> pNodes) : base(pTaskID, pStatus)
        {
            TaskID = pTaskID;
            Directories = new List<RemoteDirectoryNode>();
            if (pNodes != null)
            {
                // The loop variable is typed DirectoryNode, so each element must be a
                // DirectoryNode, or the implicit cast throws InvalidCastException.
                foreach (DirectoryNode node in pNodes)
                {
                    Directories.Add(new RemoteDirectoryNode(node));
                }
            }
        }

        [DataMember]
        public List<RemoteDirectoryNode> Directories { get; set; }

        public List<IDirectoryNode> GetDirectoryNodes()
        {
            // Returns a new list, so adding to or removing from it leaves Directories unchanged;
            // the node objects themselves are shared.
            return new List<IDirectoryNode>(Directories.ToArray());
        }
    }
}
