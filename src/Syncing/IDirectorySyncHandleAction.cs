namespace SyncLib.Syncing
{
    /// <summary>
    /// Marker for directory actions. It adds no members to ISyncHandleAction.
    /// </summary>
    public interface IDirectorySyncHandleAction : ISyncHandleAction
    {
    }
}
