using DB.Entity;

namespace SyncLib.Database
{
    /// <summary>
    /// Represents a row in the acl database table, which can tell
    /// who has access to what on the server
    /// </summary>
    public class Acl : Entity
    {
        /// <summary>
        /// Account Name this acl is for
        /// </summary>
        public string AccountName { get; set; }

        /// <summary>
        /// Workspace this acl entry relates to
        /// </summary>
        public string WorkspaceName { get; set; }

        /// <summary>
        /// ReadWrite | ReadOnly | LicenseExpired | PreviewOnly
        /// </summary>
        public string AccessType { get; set; }

        /// <summary>
        /// The path in the workspace this acl has been created for
        /// or null if the acl belongs to the entire workspace
        /// </summary>
        public string Path { get; set; }
    }
}
