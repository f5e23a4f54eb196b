namespace SyncLib
{

    /// <summary>
    /// This value is used by the background sync task to know 
    /// what is the direction we are syncing. Example: Upload,
    /// Download, Both(TwoWay)
    /// </summary>
    public enum SyncDirection
    {
        /// <summary>
        /// TwoWay is the zero value, so an unset direction means both ways.
        /// </summary>
        TwoWay,
        ServerToClient,
        ClientToServer
    }
}
