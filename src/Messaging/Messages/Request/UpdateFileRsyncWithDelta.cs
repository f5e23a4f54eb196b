/*
 * Request to update a file in a workspace by rsync, sending the delta bytes together with the file
 * node wrapped as a RemoteFileNode.
 */
using System;
using System.Runtime.Serialization;
using SyncLib.Database;
using SyncLib.Messaging.Enum;
using SyncLib.Node;

namespace SyncLib.Messaging.Messages.Request
{
    public class UpdateFileRsyncWithDelta : RequestMessage
    {
        public string WorkspaceName { get; set; }

        public UpdateFileRsyncWithDelta(Guid pTaskID, IFileNode pNode, byte[] delta, string pWorkspaceName)
        {
            TaskID = pTaskID;
            Node = new RemoteFileNode(pNode);
            WorkspaceName = pWorkspaceName;
            // The array is kept by reference, so the caller's later changes to it appear in the
            // message.
            Delta = delta;
        }

        [DataMember]
        public RemoteFileNode Node { get; set; }

        [DataMember]
        public byte[] Delta { get; set; }
    }
}
