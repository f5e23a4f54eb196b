using DB.Context;

namespace SyncLib.Database
{
    /// <summary>
    /// The unit of work over a replica's SQLite archive
    /// </summary>
    public class SqliteArchiveUnitOfWork : ArchiveUnitOfWork
    {
        public SqliteArchiveUnitOfWork(IDbInfo databaseInfo) : base(new ArchiveContext(databaseInfo))
        {
            Events = new SqliteEventRepository(Archivecontext);
            Nodes = new SqliteNodeRepository(Archivecontext);
            Settings = new SettingRepository(Archivecontext);
        }
    }
}
