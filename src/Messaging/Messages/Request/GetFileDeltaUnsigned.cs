using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
using SyncLib.Messaging.Enum;
using SyncLib.Utilities;

namespace SyncLib.Messaging.Messages.Request
{
    /// <summary>
    ///     GetFileDeltaUnsigned
    ///     Gets a portion of file from server
    /// </summary>
    public class GetFileDeltaUnsigned : RequestMessage
    {
        private string _relativePath;

        /// <summary>
        ///     GetFileDeltaUnsigned
        ///     Gets a portion of file from server
        /// </summary>
        public GetFileDeltaUnsigned(Guid pTaskID, string pRelativePath, int pPart, int pChunkSize)
        {
            TaskID = pTaskID;
            RelativePath = pRelativePath;
            Part = pPart;
            ChunkSize = pChunkSize;
        }

        [DataMember]
        public string RelativePath
        {
            get => _relativePath;
            // The path is normalized on every set, including the constructor's assignment.
            set => _relativePath = PathHelper.NormalizeRelativePath(value);
        }

        /// <summary>
        /// Unlike GetFileDelta, this request has no Signature member. Only path, Part and ChunkSize
        /// are marked as data members.
        /// </summary>
        [DataMember]
        public int Part { get; set; }

        [DataMember]
        public int ChunkSize { get; set; }
    }
}
