/*
 * File node for the remote side. It copies every path, size, time, flag and hash value from
 * another file node into plain auto-properties, under a new RemoteRootNode with an empty path.
 */
using SyncLib.Database;

namespace SyncLib.Node
{
    public class RemoteFileNode : FileNode, IRemoteFileNode
    {
        #region Constructors

        public RemoteFileNode(IFileNode pNode) : base(new RemoteRootNode())
        {
            // A null source leaves every value at its default.
            if (pNode != null)
            {
                Path = pNode.Path;
                // RelativePath and ParentPath are stored normalized by NodeInfo, while Path is
                // kept as given.
                RelativePath = pNode.RelativePath;
                ParentPath = pNode.ParentPath;
                Size = pNode.Size;
                CreationTimeUtc = pNode.CreationTimeUtc;
                LastWriteTimeUtc = pNode.LastWriteTimeUtc;
                ReadOnly = pNode.ReadOnly;
                Hidden = pNode.Hidden;
                Hash = pNode.Hash;
            }
        }

        #endregion

        #region Abstract properties

        public override string Path { get; set; }

        public override long Size { get; set; }

        public override int CreationTimeUtc { get; set; }

        public override int LastWriteTimeUtc { get; set; }

        public override bool ReadOnly { get; set; }

        public override bool Hidden { get; set; }

        public override string Hash { get; set; }

        #endregion
    }
}
