using System;
using DB;
using DB.Context;
using Microsoft.EntityFrameworkCore;

namespace SyncLib.Database
{
    /// <summary>
    /// The SQLite archive of a replica: its nodes, events and settings
    /// </summary>
    public class ArchiveContext : BraberiaContext, IArchiveContext
    {
        public ArchiveContext(IDbInfo databaseInfo) : base(databaseInfo) { }

        public DbSet<Node> Nodes { get; set; }
        public DbSet<Event> Events { get; set; }
        public DbSet<Setting> Settings { get; set; }

        public DateTime LastSyncTimer { get; set; }
        public DateTime LastFullSyncTimer { get; set; }
    }
}
