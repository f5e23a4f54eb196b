/*
 * File system exception that also carries a SyncError. Its path rules, including the UNKNOWN_PATH
 * fallback for null, come from FileSystemException.
 */
using System;

namespace SyncLib.Syncing
{
    public class SyncErrorFileSystemException : FileSystemException
    {
        public SyncError Error { get; private set; }

        #region Constructors

        public SyncErrorFileSystemException(string message, string path, SyncError error)
            : base(message, path) => Error = error;

        public SyncErrorFileSystemException(string message, Exception inner, string path, SyncError error)
            : base(message, inner, path) => Error = error;

        #endregion
    }
}
