/*
 * Directory node for the remote side. It copies the paths and flags of another directory node into
 * plain properties and hangs under a new RemoteRootNode with an empty path.
 */
using SyncLib.Database;

namespace SyncLib.Node
{
    public class RemoteDirectoryNode : DirectoryNode, IRemoteDirectoryNode
    {
        #region Constructors

        public RemoteDirectoryNode(IDirectoryNode pNode)
            : base(new RemoteRootNode())
        {
            // A null source leaves every value at its default.
            if (pNode != null)
            {
                // ParentPath and RelativePath still go through NodeInfo's normalizing setters,
                // while Path here is a plain auto-property.
                ParentPath = pNode.ParentPath;
                Path = pNode.Path;
                ReadOnly = pNode.ReadOnly;
                Hidden = pNode.Hidden;
                Path = pNode.Path;
                RelativePath = pNode.RelativePath;
                ReadOnly = pNode.ReadOnly;
                Hidden = pNode.Hidden;
            }
        }

        #endregion

        #region Abstract properties

        public override string Path { get; set; }

        public override bool ReadOnly { get; set; }

        public override bool Hidden { get; set; }

        #endregion
    }
}
