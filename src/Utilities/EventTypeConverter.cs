/*
 * Maps the program's event kinds onto the replica's event kinds, one case for each named kind.
 */
namespace SyncLib.Utilities
{
    public static class EventTypeConverter
    {
        public static ReplicaEventType Convert(EventType pEventType)
        {
            switch (pEventType)
            {
                case EventType.New: return ReplicaEventType.New;
                case EventType.Deleted: return ReplicaEventType.Deleted;
                case EventType.PropertiesUpdated: return ReplicaEventType.PropertiesUpdated;
                // Any other kind, including unnamed values, becomes DataUpdated.
                default: return ReplicaEventType.DataUpdated;
            }
        }
    }
}
