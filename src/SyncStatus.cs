namespace SyncLib
{
    /// <summary>
    /// Use this enum to determine where each ReplicaEvent is in the two-way sync handshake.
    /// DO NOT CHANGE THE LIST OF ENUMS BELOW WITHOUT ASKING AN ADMIN! CHANGING THIS WILL
    /// MIX THEM UP ON THE CLIENT AND SERVER. THROW NEW ENUMS AT THE END.
    /// </summary>
    public enum SyncStatus
    {
        /// <summary>
        /// ToSync is the zero value, so an unset status reads as ToSync.
        /// </summary>
        ToSync,
        Syncing,
        WaitingForSync
    }
}
