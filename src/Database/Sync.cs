using System;
using DB.Entity;

namespace SyncLib.Database
{
    /// <summary>
    /// Represents a row in the sync table, which indicates an ongoing 
    /// or finished synchronisation between a client and the server
    /// </summary>
    public class Sync : Entity
    {
        public string LocationID { get; set; }
        public string AccountName { get; set; }
        public string WorkspaceName { get; set; }
        public bool Used { get; set; }
        public DateTime? ExpiryDstamp { get; set; }
        public string Version { get; set; }
        public DateTime? Start { get; set; }
        public DateTime? Stop { get; set; }
        public string SyncType { get; set; }
        public string SyncResult { get; set; }
        /// <summary>
        /// Defaults to local time from DateTime.Now at construction, not UTC; the other timestamps
        /// start null.
        /// </summary>
        public DateTime? CreationDstamp { get; set; } = DateTime.Now;

        public Sync() : base() { }
    }
}
