/*
 * Abstract unit of work for the archive store. It exposes event, node and setting repositories
 * that derived classes assign, and sync timestamps that pass straight through to the archive
 * context.
 */
namespace SyncLib.Database {
    using DB.UnifOfWork;
    using DB;
    using System;
    using Microsoft.EntityFrameworkCore;

    public abstract class ArchiveUnitOfWork : UnitOfWork, IArchiveUnitOfWork {
        /// <summary>
        /// Uses `as`, so this yields null if the stored context is not an ArchiveContext; the
        /// constructor accepts only one.
        /// </summary>
        protected ArchiveContext Archivecontext { get { return this._context as ArchiveContext; } }
        public IEventRepository Events { get; protected set; }
        public INodeRepository Nodes { get; protected set; }
        public ISettingRepository Settings { get; protected set; }

        public BraberiaContext BraberiaContext { get { return _context; } }
        public DateTime LastSyncTimer {
            get => Archivecontext.LastSyncTimer;
            set => Archivecontext.LastSyncTimer = value;
        }
        public DateTime LastFullSyncTimer
        {
            get => Archivecontext.LastFullSyncTimer;
            set => Archivecontext.LastFullSyncTimer = value;
        }

        protected ArchiveUnitOfWork(ArchiveContext context) : base(context) { }

        public void Vacuum()
        {
            // Runs VACUUM at once as raw SQL, outside EF Core change tracking, so pending tracked
            // changes are not saved by it.
            this.Archivecontext.Database.ExecuteSqlRaw("VACUUM");
        }
    }
}
