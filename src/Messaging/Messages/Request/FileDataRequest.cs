/*
 * Request for a byte range of a file in a workspace, given by a relative path and by start and
 * stop byte offsets.
 */
using System;
using System.Runtime.Serialization;
using SyncLib.Messaging.Enum;
using SyncLib.Utilities;

namespace SyncLib.Messaging.Messages.Request
{
    public class FileDataRequest : RequestMessage
    {
        private string _relativePath;

        public string WorkspaceName { get; set; }

        public FileDataRequest(Guid pTaskID, string pRelativePath, long pStartByte, long pStopByte, string pWorkspaceName)
        {
            TaskID = pTaskID;
            RelativePath = pRelativePath;
            StartByte = pStartByte;
            StopByte = pStopByte;
            WorkspaceName = pWorkspaceName;
        }

        /// <summary>
        /// The setter passes each path through PathHelper.NormalizeRelativePath, including the
        /// constructor's assignment, so callers may pass paths that are not yet normalized.
        /// </summary>
        [DataMember]
        public string RelativePath
        {
            get => _relativePath;
            set => _relativePath = PathHelper.NormalizeRelativePath(value);
        }

        /// <summary>
        /// Both offsets are stored as given, and no range check is made here.
        /// </summary>
        [DataMember]
        public long StartByte { get; set; }

        [DataMember]
        public long StopByte { get; set; }
    }
}
