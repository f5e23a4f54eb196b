/*
 * Entity tying a workspace to a location ID, with nullable stamps for the sync window and a stolen
 * flag.
 */
using System;
using DB.Entity;

namespace SyncLib.Database
{
    /// <summary>
    /// Represents a synchronised workspace for a location.
    /// </summary>
    public class WorkspaceLocation : Entity
    {
        public WorkspaceLocation() { }

        /// <summary>
        /// Stamps creation with local time, clears the sync stamps and marks the row not stolen;
        /// the parameterless constructor leaves CreationDstamp null.
        /// </summary>
        public WorkspaceLocation(string pWorkspaceName, string pLocationID) : base()
        {
            CreationDstamp = DateTime.Now;
            LocationId = pLocationID;
            Stolen = false;
            SyncNextFromDstamp = null;
            SyncStartDstamp = null;
            SyncStopDstamp = null;
            WorkspaceName = pWorkspaceName;
        }

        public DateTime? SyncNextFromDstamp { get; set; }
        public DateTime? SyncStartDstamp { get; set; }
        public DateTime? SyncStopDstamp { get; set; }
        public string LocationId { get; set; } = "";
        public string WorkspaceName { get; set; } = "";
        public bool? Stolen { get; set; } = false;
        public DateTime? CreationDstamp { get; set; }
    }
}
