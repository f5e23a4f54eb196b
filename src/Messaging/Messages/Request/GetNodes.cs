using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
using SyncLib.Messaging.Enum;
using SyncLib.Node;
using SyncLib.Utilities;

namespace SyncLib.Messaging.Messages.Request
{
    /// <summary>
    ///     GetNodes
    ///     Gets all the Nodes for the INode relative path from the server
    /// </summary>
    public class GetNodes : RequestMessage
    {
        private string _relativePath;

        /// <summary>
        ///     GetNodes
        ///     Gets all the Nodes for the INode relative path from the server
        /// </summary>
        public GetNodes(Guid pTaskID, string pRelativePath, string pWorkspaceName)
        {
            TaskID = pTaskID;
            RelativePath = pRelativePath;
            WorkspaceName = pWorkspaceName;
        }

        public string WorkspaceName { get; set; }

        [DataMember]
        public string RelativePath
        {
            get => _relativePath;
            // The setter normalizes every value, including the constructor's assignment. A value
            // written straight into _relativePath would skip this step.
            set => _relativePath = PathHelper.NormalizeRelativePath(value);
        }
    }
}
