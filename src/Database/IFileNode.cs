/*
 * Node data for a file: the INodeInfo path fields, plus creation and write times stored as Int32,
 * a content hash and a size.
 */
using System;

namespace SyncLib.Database
{
    public interface IFileNode : INodeInfo
    {
        Int32 CreationTimeUtc { get; set; }
        Int32 LastWriteTimeUtc { get; set; }
        string Hash { get; set; }
        long Size { get; set; }

        bool Equals(IFileNode p);

        bool Equals(object obj);

        int GetHashCode();
    }
}
