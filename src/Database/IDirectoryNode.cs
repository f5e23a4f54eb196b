namespace SyncLib.Database
{
    /// <summary>
    /// Adds no members. The type only marks a node as a directory.
    /// </summary>
    public interface IDirectoryNode : INodeInfo
    {
    }
}
