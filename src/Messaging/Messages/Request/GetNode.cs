using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
using SyncLib.Messaging.Enum;
using SyncLib.Node;
using SyncLib.Utilities;

namespace SyncLib.Messaging.Messages.Request
{
    /// <summary>
    ///     GetNode
    ///     Gets INode from the server at a file path
    /// </summary>
    public class GetNode : RequestMessage
    {
        private string _relativePath;

        /// <summary>
        ///     GetNode
        ///     Gets INode from the server at a file path
        /// </summary>
        public GetNode(Guid pTaskID, string pRelativePath, string pWorkspaceName)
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
            // Every value passes through NormalizeRelativePath, including the constructor's
            // argument, so callers may pass unnormalized paths.
            set => _relativePath = PathHelper.NormalizeRelativePath(value);
        }
    }
}
