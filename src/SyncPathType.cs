namespace SyncLib
{
    /// <summary>
    /// This is a flag argument that only the local client should
    /// be setting and updating. Local changes are downloadd first,
    /// remote changes are uploaded like normal during a sync, while
    /// failed paths are pushed to the end, regardless of order that
    /// they are assigned
    /// </summary>
    public enum SyncPathType
    {
        /// <summary>
        /// Enum position does not set sync order; FailedPath is also the default.
        /// </summary>
        FailedPath,
        LocalChange,
        RemoteChange
    }
}
