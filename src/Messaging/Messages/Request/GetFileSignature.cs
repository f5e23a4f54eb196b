using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
using SyncLib.Messaging.Enum;
using SyncLib.Utilities;

namespace SyncLib.Messaging.Messages.Request
{
    /// <summary>
    ///     GetFileSignature
    ///     Gets the signature of a file part from the server
    /// </summary>
    public class GetFileSignature : RequestMessage
    {
        private string _relativePath;

        /// <summary>
        ///     GetFileSignature
        ///     Gets the signature of a file part from the server
        /// </summary>
        public GetFileSignature(Guid pTaskID, string pRelativePath, int pPart, int pChunkSize)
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
        /// Part and ChunkSize are ints stored as given. Neither is checked for zero or negative
        /// values here.
        /// </summary>
        [DataMember]
        public int Part { get; set; }

        [DataMember]
        public int ChunkSize { get; set; }
    }
}
