/*
 * Root for remote nodes; its path is always empty.
 */
using SyncLib.Database;

namespace SyncLib.Node
{
    public class RemoteRootNode : RootNode, IRemoteRootNode
    {
        #region Constructors

        public RemoteRootNode() : base("")
        { }

        #endregion
    }
}
