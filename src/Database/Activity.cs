using DB.Entity;


namespace SyncLib.Database
{
    /// <summary>
    /// Holds information on an activity perfomed by a user on a file
    /// or dir
    /// </summary>
    public class Activity : Entity
    {
        /// <summary>
        /// Path of the the file or dir this activity has been
        /// performed on
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Path of all the parents below the root to the path(File or Folder) this activity has been
        /// performed on
        /// </summary>
        public string Parent { get; set; }

        /// <summary>
        /// Workspace of the file or dir this activity has been
        /// performed on
        /// </summary>
        public string WorkspaceName { get; set; }

        /// <summary>
        /// Account Name of the user that performed this activity
        /// </summary>
        public string AccountName { get; set; }

        /// <summary>
        /// LocationID the activity has been performed on
        /// </summary>
        public string LocationID { get; set; }

        /// <summary>
        /// Indicates wether it was a file or dir, NONE is used for
        /// deleted files or dirs of which the type is unknown
        /// </summary>
        public NodeType NodeType { get; set; }

        /// <summary>
        /// EventType as defined in EventType enum of SyncLib namespace
        /// </summary>
        public string EventType { get; set; }

    }
}
