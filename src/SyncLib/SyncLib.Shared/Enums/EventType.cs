namespace SyncLib
{
    public enum EventType
    {
        Conflict = 1,
        DataUpdated,
        Deleted,
        New,
        PropertiesUpdated,
        FailedPath
    }
}
