using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
using SyncLib.Messaging.Enum;
using SyncLib.Utilities;

namespace SyncLib.Messaging.Messages.Request
{
    /// <summary>
    ///     GetDirectories
    ///     Gets all the directories for the relative path from the server
    /// </summary>
    public class GetDirectories : RequestMessage
    {
        private string _relativePath;

        /// <summary>
        ///     GetDirectories
        ///     Gets all the directories for the relative path from the server
        /// </summary>
        public GetDirectories(Guid pTaskID, string pRelativePath, string pWorkspaceName)
        {
            TaskID = pTaskID;
            RelativePath = pRelativePath;
            WorkspaceName = pWorkspaceName;
        }

        [DataMember]
        public string RelativePath
        {
            get => _relativePath;
            // The setter normalizes every value, including the constructor's assignment. A value
            // written straight into _relativePath would skip this step.
            set => _relativePath = PathHelper.NormalizeRelativePath(value);
        }

        public string WorkspaceName { get; set; }
    }
}
