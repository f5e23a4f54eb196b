/*
 * Kinds of recorded change; Unknown is 0, Conflict 1, and the rest count on to FailedPath at 6.
 */
namespace SyncLib
{
    public enum EventType
    {
        Unknown = 0,
        Conflict = 1,
        DataUpdated,
        Deleted,
        New,
        PropertiesUpdated,
        FailedPath
    }
}
