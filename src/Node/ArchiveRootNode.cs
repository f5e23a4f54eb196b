/*
 * Root for archive nodes; it only hands the archive root path to RootNode.
 */
namespace SyncLib.Node
{
    public class ArchiveRootNode : RootNode
    {
        public ArchiveRootNode(string pRootPath)
            : base(pRootPath)
        { }
    }
}
