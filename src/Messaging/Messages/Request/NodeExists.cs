/*
 * Request asking whether a node exists at a relative path within a workspace, tied to a task ID.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
using SyncLib.Messaging.Enum;
using SyncLib.Utilities;

namespace SyncLib.Messaging.Messages.Request
{
    public class NodeExists : RequestMessage
    {
        private string _relativePath;

        public string WorkspaceName { get; set; }

        public NodeExists(Guid pTaskID, string pRelativePath, string pWorkspaceName)
        {
            TaskID = pTaskID;
            RelativePath = pRelativePath;
            WorkspaceName = pWorkspaceName;
        }

        /// <summary>
        /// The setter normalizes each assigned path through PathHelper, so the stored path is
        /// always the normalized form.
        /// </summary>
        [DataMember]
        public string RelativePath
        {
            get => _relativePath;
            set => _relativePath = PathHelper.NormalizeRelativePath(value);
        }
    }
}
