/*
 * A local replica's root node, with no members beyond IRootNode.
 */
using SyncLib.Database;

namespace SyncLib.Node
{
    public interface ILocalRootNode : IRootNode
    {
    }
}
