/*
 * Represents a file kept as a record in an archive database. Each file property reads and writes
 * straight through to the wrapped Database.Node, so any change lands in that record. Nullable
 * columns read back as 0 or false when empty. Path is built from the archive root's path plus the
 * path stored in the record.
 */
using SyncLib.Database;
using System.IO;

namespace SyncLib.Node
{
    public class ArchiveFileNode : FileNode
    {
        public Database.Node Node { get; private set; }

        #region Constructors

        public ArchiveFileNode(ArchiveRootNode pRoot, Database.Node pNode)
            : base(pRoot) => Node = pNode;

        #endregion


        #region Database mapped properties

        public override int CreationTimeUtc
        {
            get => Node.Ctime ?? 0;
            set => Node.Ctime = value;
        }

        public override bool Hidden
        {
            get => Node.Hidden ?? false;
            set => Node.Hidden = value;
        }

        public override int LastWriteTimeUtc
        {
            get => Node.Mtime ?? 0;
            set => Node.Mtime = value;
        }

        public override string Hash
        {
            get => Node.Hash;
            set => Node.Hash = value;
        }

        public override string Path
        {
            // The getter joins the root path, a separator and the stored path, then resolves the
            // result with GetFullPath. The setter stores the value unchanged, so reading it back
            // always has the root in front. For example, root "/arch" and stored "a/b.txt" read as
            // "/arch/a/b.txt".
            get => System.IO.Path.GetFullPath(Root.Path + System.IO.Path.DirectorySeparatorChar + Node.Path);

            set => Node.Path = value;
        }

        public override bool ReadOnly
        {
            get => Node.ReadOnly ?? false;
            set => Node.ReadOnly = value;
        }

        public override long Size
        {
            get => Node.Size ?? 0;
            set => Node.Size = value;
        }

        #endregion
    }
}
