/*
 * A remote replica's directory node, with nothing beyond IDirectoryNode.
 */
using SyncLib.Database;

namespace SyncLib.Node
{
    public interface IRemoteDirectoryNode : IDirectoryNode
    {
    }
}
