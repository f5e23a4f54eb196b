/*
 * Request to add a file to a named workspace within a task. The constructor wraps the file node in
 * a RemoteFileNode, the form carried in the serialized Node property.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
using SyncLib.Database;
using SyncLib.Messaging.Enum;
using SyncLib.Node;

namespace SyncLib.Messaging.Messages.Request
{
    public class AddFile : RequestMessage
    {
        public string WorkspaceName { get; set; }

        public AddFile(Guid pTaskID, IFileNode pNode, string pWorkspaceName)
        {
            TaskID = pTaskID;
            Node = new RemoteFileNode(pNode);
            WorkspaceName = pWorkspaceName;
        }

        [DataMember]
        public RemoteFileNode Node { get; set; }
    }
}
