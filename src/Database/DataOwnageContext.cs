/*
 * Abstract Entity Framework Core context exposing the Acl, Workspace and WorkspaceLocation tables
 * as DbSets, buildable from either database-info type that NmdContext accepts.
 */
using DB;
using DB.Context;
using Microsoft.EntityFrameworkCore;

namespace SyncLib.Database
{
    public abstract class DataOwnageContext : NmdContext, IDataOwnageContext
    {
        public DataOwnageContext(ISqlLiteInfo databaseInfo) : base(databaseInfo) { }

        public DataOwnageContext(IPostgressInfo databaseInfo) : base(databaseInfo) { }

        public DbSet<Acl> Acls { get; set; }

        public DbSet<Workspace> Workspaces { get; set; }

        public DbSet<WorkspaceLocation> WorkspaceLocations { get; set; }
    }
}
