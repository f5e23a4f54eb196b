/*
 * Request for one part of a file's delta. It is sent with a signature byte array, a part number
 * and a chunk size, and it carries no workspace name.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
using SyncLib.Messaging.Enum;
using SyncLib.Utilities;

namespace SyncLib.Messaging.Messages.Request
{
    /// <summary>
    ///     GetFileDelta
    ///     Gets a portion of file from server
    /// </summary>
    public class GetFileDelta : RequestMessage
    {
        private string _relativePath;

        /// <summary>
        ///     GetFileDelta
        ///     Gets a portion of file from server
        /// </summary>
        public GetFileDelta(Guid pTaskID, string pRelativePath, byte[] pSignature, int pPart, int pChunkSize)
        {
            TaskID = pTaskID;
            // The array is stored by reference, so if the caller later changes the array, the
            // message sees the change.
            Signature = pSignature;
            RelativePath = pRelativePath;
            Part = pPart;
            ChunkSize = pChunkSize;
        }

        /// <summary>
        /// Assigned paths, including the one from the constructor, are normalized through
        /// PathHelper before they are stored in the private field.
        /// </summary>
        [DataMember]
        public string RelativePath
        {
            get => _relativePath;
            set => _relativePath = PathHelper.NormalizeRelativePath(value);
        }

        [DataMember]
        public byte[] Signature { get; set; }

        [DataMember]
        public int Part { get; set; }

        [DataMember]
        public int ChunkSize { get; set; }
    }
}
