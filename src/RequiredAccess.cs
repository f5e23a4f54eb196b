namespace SyncLib
{

    /// <summary>
    /// Access required for some function.
    /// </summary>
    public enum RequiredAccess
    {
        /// <summary>
        /// ReadOnly is first, so an unset value asks for the lower level.
        /// </summary>
        ReadOnly,
        ReadWrite
    }
}
