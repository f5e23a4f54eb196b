/*
 * Root for local nodes; it takes the directory's full path, so a relative DirectoryInfo still
 * yields an absolute root.
 */
using SyncLib.Database;
using System.IO;

namespace SyncLib.Node
{
    public class LocalRootNode : RootNode, ILocalRootNode
    {
        #region Constructors

        public LocalRootNode(DirectoryInfo pRoot)
            : base(pRoot.FullName)
        { }

        #endregion
    }
}
