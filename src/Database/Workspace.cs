using System;
using DB.Entity;

namespace SyncLib.Database
{
    /// <summary>
    /// Represents a workspace whenever a client syncs, domain of a user.
    /// </summary>

    public class Workspace : Entity
    {
        /// <summary>
        /// The Name of the workspace
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Physical location of this workspace on the server (partition and more)
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Location of the revisions
        /// </summary>
        public string RevisionPath { get; set; }

        /// <summary>
        /// Location of the trash
        /// </summary>
        public string TrashPath { get; set; }

        /// <summary>
        /// Location of the quarantine if files get misused by the user
        /// </summary>
        public string QuarantinePath { get; set; }

        /// <summary>
        /// Location archive     
        /// </summary>
        public string ArchivePath { get; set; }

        /// <summary>
        /// Location of the temporary thumbnail files
        /// </summary>
        public string ThumbnailPath { get; set; }

        /// <summary>
        /// RootAlias has no rule or default here; it stays null until set.
        /// </summary>
        public string RootAlias { get; set; }

        /// <summary>
        /// Non-nullable dates: when never assigned they hold DateTime.MinValue rather than null.
        /// </summary>
        public DateTime LastUpdatedStamp { get; set; }

        public DateTime CreationDstamp { get; set; }

        /// <summary>
        /// Sizes are long so values past int's 2,147,483,647 limit, about 2 GB in bytes, fit
        /// without overflow.
        /// </summary>
        public long DiskUsage { get; set; }

        public DateTime DiskUsageDstamp { get; set; }

        ///<summary>
        /// Storage level Quota for the workspace
        ///</summary>
        public long Quota { get; set; }

        ///<summary>
        /// The level (in bytes) of disk space before the users get a warning that they are running low
        ///</summary>
        public long QuotaWarningLevel { get; set; }

        ///<summary>
        /// Path to the image used in the client
        ///</summary>

        public string ImagePath { get; set; }

        ///<summary>
        /// Path to the temporary cache path
        ///</summary>
        public string TempPath { get; set; }

        ///<summary>
        /// The backend that is used to store these files
        ///</summary>

        public string StorageBackend { get; set; }
        /// <summary>
        /// IndexStatus is a free-form string; no allowed values are checked here.
        /// </summary>
        public string IndexStatus { get; set; }
    }
}
