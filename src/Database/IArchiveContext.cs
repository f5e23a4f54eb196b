/*
 * Entity Framework Core context for archive nodes, events and settings, plus last sync and last
 * full sync times.
 */
using System;
using Microsoft.EntityFrameworkCore;
using DB.Context;

namespace SyncLib.Database
{
    public interface IArchiveContext : IBraberiaContext, IDisposable
    {
        DbSet<Node> Nodes { get; set; }
        DbSet<Event> Events { get; set; }
        DbSet<Setting> Settings { get; set; }

        DateTime LastSyncTimer { get; set; }
        DateTime LastFullSyncTimer { get; set; }
    }
}
