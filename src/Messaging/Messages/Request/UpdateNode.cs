/*
 * Request to update a node's info in a workspace. The constructor wraps any INodeInfo in a
 * JsonNodeInfo, the form stored in the serialized Node property.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
using SyncLib.Database;
using SyncLib.Messaging.Enum;
using SyncLib.Node;

namespace SyncLib.Messaging.Messages.Request
{
    public class UpdateNode : RequestMessage
    {
        public string WorkspaceName { get; set; }

        public UpdateNode(Guid pTaskID, INodeInfo pNode, string pWorkspaceName)
        {
            TaskID = pTaskID;
            Node = new JsonNodeInfo(pNode);
            WorkspaceName = pWorkspaceName;
        }

        [DataMember]
        public JsonNodeInfo Node { get; set; }
    }
}
