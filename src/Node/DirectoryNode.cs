/*
 * Base for directory nodes: it fixes the node type to Directory and leaves paths and attribute
 * flags to subclasses.
 */
using SyncLib.Database;

namespace SyncLib.Node
{
    public abstract class DirectoryNode : NodeInfo, IDirectoryNode
    {
        #region Constructor

        protected DirectoryNode(IRootNode pRoot)
            : base(pRoot, NodeType.Directory)
        { }

        #endregion

    }
}
