/*
 * A remote replica's file node, with nothing beyond IFileNode.
 */
using SyncLib.Database;

namespace SyncLib.Node
{
    public interface IRemoteFileNode : IFileNode
    {
    }
}
