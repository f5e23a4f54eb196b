/*
 * Node info for the remote side in which every path and flag is a plain auto-property, so nothing
 * is normalized, validated or derived from the root.
 */
using SyncLib.Database;
using SyncLib.Node;
using SyncLib.Utilities;
using System;

namespace SyncLib.Node
{
    /// <summary>
    /// Summary description for NodeInfo.
    /// </summary>
    public class RemoteNodeInfo : NodeInfo, INodeInfo
    {
        #region Constructor

        public RemoteNodeInfo()
        {
        }

        public RemoteNodeInfo(INodeInfo pNode) : base()
        {
            // Root, type, flags and all three paths are copied exactly as they are. A null source
            // leaves the defaults, including null paths.
            if (pNode != null)
            {
                Root = pNode.Root;
                Type = pNode.Type;
                Hidden = pNode.Hidden;
                Path = pNode.Path;
                ReadOnly = pNode.ReadOnly;
                RelativePath = pNode.RelativePath;
                ParentPath = pNode.ParentPath;
            }
        }

        /// <summary>
        /// No path is set here, so all three paths start out null.
        /// </summary>
        public RemoteNodeInfo(RootNode pRoot, NodeType pType)
            :base(pRoot, pType)
        { }

        #endregion

        #region Properties

        public override string ParentPath { get; set; }

        public override bool Hidden { get; set; }

        public override string Path { get; set; }

        public override bool ReadOnly { get; set; }

        public override string RelativePath { get; set; }

        #endregion
    }
}
