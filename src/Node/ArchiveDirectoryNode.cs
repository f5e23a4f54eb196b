/*
 * A directory node backed by an archive Node row. Hidden, ReadOnly and Path read and write that
 * row, and a null flag reads as false.
 */
using SyncLib.Database;

namespace SyncLib.Node
{
    public class ArchiveDirectoryNode : DirectoryNode
    {
        public Database.Node Node { get; private set; }

        #region Constructors

        public ArchiveDirectoryNode(ArchiveRootNode pRoot, Database.Node pNode)
            : base(pRoot) => Node = pNode;

        #endregion

        #region Database mapped properties

        public override bool Hidden
        {
            get => Node.Hidden ?? false;
            set => Node.Hidden = value;
        }

        public override string Path
        {
            // With a root path of /data/ws and a stored path of a/b, this gives /data/ws/a/b.
            // GetFullPath also resolves any ".." segments.
            get => System.IO.Path.GetFullPath(Root.Path + System.IO.Path.DirectorySeparatorChar + Node.Path);
            set => Node.Path = value;
        }

        public override bool ReadOnly
        {
            get => Node.ReadOnly ?? false;
            set => Node.ReadOnly = value;
        }

        #endregion
    }
}
