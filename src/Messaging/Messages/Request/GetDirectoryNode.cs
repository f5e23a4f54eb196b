/*
 * Request for the directory node at a relative path in a workspace, tied to a task ID.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
using SyncLib.Messaging.Enum;
using SyncLib.Utilities;

namespace SyncLib.Messaging.Messages.Request
{
    /// <summary>
    ///     GetDirectoryNode
    /// </summary>
    public class GetDirectoryNode : RequestMessage
    {
        private string _relativePath;

        /// <summary>
        ///     GetDirectoryNode
        /// </summary>
        public GetDirectoryNode(Guid pTaskID, string pRelativePath, string pWorkspaceName)
        {
            TaskID = pTaskID;
            RelativePath = pRelativePath;
            WorkspaceName = pWorkspaceName;
        }

        /// <summary>
        /// Every assigned path is normalized through PathHelper.NormalizeRelativePath before it is
        /// stored, including the one set in the constructor. Callers may therefore pass paths that
        /// are not yet normalized, and reads always return the normalized form.
        /// </summary>
        [DataMember]
        public string RelativePath
        {
            get => _relativePath;
            set => _relativePath = PathHelper.NormalizeRelativePath(value);
        }

        public string WorkspaceName { get; set; }
    }
}
