/*
 * Unit of work over the archive: event, node and setting repositories, sync timestamps, the
 * underlying context and a Vacuum operation.
 */
using System;
using DB;
using DB.UnifOfWork;

namespace SyncLib.Database
{
    public interface IArchiveUnitOfWork : IUnitOfWork, IDisposable
    {
        BraberiaContext BraberiaContext { get; }
        IEventRepository Events { get; }
        INodeRepository Nodes { get; }
        ISettingRepository Settings { get; }

        DateTime LastSyncTimer { get; set; }
        DateTime LastFullSyncTimer { get; set; }

        void Vacuum();
    }
}
