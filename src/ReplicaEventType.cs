namespace SyncLib
{
    /// <summary>
    /// This enum is used by the Event class to set the EventType value.
    /// DO NOT CHANGE THE LIST OF ENUMS BELOW WITHOUT ASKING AN ADMIN! CHANGING THIS WILL
    /// MIX THEM UP ON THE CLIENT AND SERVER. THROW NEW ENUMS AT THE END.
    /// </summary>
    /// <note>
    /// Renamed enum to ReplicaEventType due to collision
    /// </note>
    public enum ReplicaEventType
    {
        /// <summary>
        /// Values travel as positional integers, so reordering changes what stored or exchanged
        /// numbers mean.
        /// </summary>
        DataUpdated,
        Deleted,
        New,
        SyncRename,
        PropertiesUpdated
    }
}
