/*
 * Exception that carries the file system path involved in an error.
 */
using System;

namespace SyncLib.Syncing
{
    public class FileSystemException : Exception
    {
        public string Path { get; protected set; } = UNKNOWN_PATH;
        public const string UNKNOWN_PATH = "Unknown";

        #region Constructors

        public FileSystemException(string message, string path)
            : base(message)
        {
            // A null path is replaced by UNKNOWN_PATH, so Path is never null after construction;
            // both constructors follow this rule.
            Path = path ?? UNKNOWN_PATH;
        }

        public FileSystemException(string message, Exception inner, string path)
            : base(message, inner)
        {
            Path = path ?? UNKNOWN_PATH;
        }

        #endregion
    }
}
