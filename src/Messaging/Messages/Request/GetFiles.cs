using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
using SyncLib.Messaging.Enum;
using SyncLib.Utilities;

namespace SyncLib.Messaging.Messages.Request
{
    /// <summary>
    ///     GetFiles
    ///     Gets all the available files from the server at a file path
    /// </summary>
    public class GetFiles : RequestMessage
    {
        private string _relativePath;

        /// <summary>
        ///     GetFiles
        ///     Gets all the available files from the server at a file path
        /// </summary>
        public GetFiles(Guid pTaskID, string pRelativePath, string pWorkspaceName)
        {
            TaskID = pTaskID;
            RelativePath = pRelativePath;
            WorkspaceName = pWorkspaceName;
        }

        [DataMember]
        public string RelativePath
        {
            get => _relativePath;
            // Every value passes through NormalizeRelativePath, including the constructor's
            // argument, so callers may pass unnormalized paths.
            set => _relativePath = PathHelper.NormalizeRelativePath(value);
        }

        public string WorkspaceName { get; set; }
    }
}
