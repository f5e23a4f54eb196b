/*
 * Base for file nodes. It fixes the node type to File and adds size, timestamps and a content hash
 * as abstract properties. Subclasses map these to a database record, the local disk or plain
 * fields. Equality extends NodeInfo's path, type and flag comparison with size and last write
 * time. Hashes are compared only when both sides have one.
 */
using SyncLib.Database;
using System;

namespace SyncLib.Node
{
    public abstract class FileNode : NodeInfo, IFileNode
    {
        #region Constructor

        protected FileNode(IRootNode pRoot)
            : base(pRoot, NodeType.File)
        { }

        #endregion

        #region Equality

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            // Only FileNode instances can match; other INodeInfo objects give false here.
            if (!(obj is FileNode node))
                return false;

            return Equals((IFileNode)node);
        }

        public bool Equals(IFileNode p)
        {
            if (!base.Equals(p))
                return false;

            if (p.Size != Size)
                return false;

            if (LastWriteTimeUtc != p.LastWriteTimeUtc)
                return false;

            // A blank or missing hash on either side counts as unknown, not as a mismatch. For
            // example, "abc" against null passes, while "abc" against "def" fails.
            if (!string.IsNullOrWhiteSpace(Hash) && 
                !string.IsNullOrWhiteSpace(p.Hash) && 
                Hash != p.Hash)
                return false;

            return true;
        }

        /// <summary>
        /// The hash is left out because it may be blank on one side of an equal pair. Mixing in
        /// only the last write time and the size keeps equal nodes on equal hash codes.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = base.GetHashCode();
            hash = (hash * 23) ^ LastWriteTimeUtc.GetHashCode();
            hash = (hash * 23) ^ Size.GetHashCode();

            return hash;
        }

        #endregion

        #region Database mapped properties

        public abstract int CreationTimeUtc { get; set; }

        public abstract int LastWriteTimeUtc { get; set; }

        public abstract long Size { get; set; }

        public abstract string Hash { get; set; }

        #endregion
    }
}
