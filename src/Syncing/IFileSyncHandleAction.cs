namespace SyncLib.Syncing
{
    /// <summary>
    /// Marker for file actions. It adds no members to ISyncHandleAction.
    /// </summary>
    public interface IFileSyncHandleAction : ISyncHandleAction
    {
    }
}
