/*
 * A remote replica's root node, with nothing beyond IRootNode.
 */
using SyncLib.Database;

namespace SyncLib.Node
{
    public interface IRemoteRootNode : IRootNode
    {
    }
}
