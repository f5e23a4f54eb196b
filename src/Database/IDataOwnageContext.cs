/*
 * Entity Framework Core context exposing ACL, workspace and workspace location tables.
 */
using System;
using Microsoft.EntityFrameworkCore;
using DB.Context;

namespace SyncLib.Database
{
    public interface IDataOwnageContext : IBraberiaContext, IDisposable
    {
        DbSet<Acl> Acls { get; set; }
        DbSet<Workspace> Workspaces { get; set; }
        DbSet<WorkspaceLocation> WorkspaceLocations { get; set; }
    }
}
