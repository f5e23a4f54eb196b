/*
 * Request to add a directory to a named workspace within a task. The constructor wraps the given
 * directory node in a RemoteDirectoryNode, which is the form held in the serialized Node property.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
using SyncLib.Database;
using SyncLib.Messaging.Enum;
using SyncLib.Node;

namespace SyncLib.Messaging.Messages.Request
{
    public class AddDirectory : RequestMessage
    {
        public string WorkspaceName { get; set; }

        public AddDirectory(Guid pTaskID, IDirectoryNode pNode, string pWorkspaceName)
        {
            TaskID = pTaskID;
            Node = new RemoteDirectoryNode(pNode);
            WorkspaceName = pWorkspaceName;
        }

        [DataMember]
        public RemoteDirectoryNode Node { get; set; }
    }
}
