/*
 * Request to delete a node at a relative path within a workspace. NodeType records whether the
 * target is a file or a directory.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
using SyncLib.Messaging.Enum;
using SyncLib.Utilities;

namespace SyncLib.Messaging.Messages.Request
{
    public class Delete : RequestMessage
    {
        private string _relativePath;

        public string WorkspaceName { get; set; }

        public Delete(Guid pTaskID, string pRelativePath, NodeType pNodeType, string pWorkspaceName)
        {
            TaskID = pTaskID;
            RelativePath = pRelativePath;
            NodeType = pNodeType;
            WorkspaceName = pWorkspaceName;
        }

        /// <summary>
        /// Every assignment goes through PathHelper.NormalizeRelativePath, including the one in the
        /// constructor, so the private field only ever holds the normalized form.
        /// </summary>
        [DataMember]
        public string RelativePath
        {
            get => _relativePath;
            set => _relativePath = PathHelper.NormalizeRelativePath(value);
        }

        [DataMember]
        public NodeType NodeType { get; set; }
    }
}
