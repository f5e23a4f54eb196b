namespace SyncLib
{
    /// <summary>
    /// Global enum to identify the type of node on a replica.
    /// DO NOT ADD TO THE ENUM UNLESS YOU ARE ADDING A NODE TYPE.
    /// </summary>
    public enum NodeType
    {
        /// <summary>
        /// Directory is the zero value, so an unset NodeType reads as Directory.
        /// </summary>
        Directory,
        File
    }
}
