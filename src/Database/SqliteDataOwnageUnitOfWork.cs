using DB.Context;

namespace SyncLib.Database
{
    /// <summary>
    /// The unit of work over the server's SQLite DataOwnage database
    /// </summary>
    public class SqliteDataOwnageUnitOfWork : DataOwnageUnitOfWork
    {
        public SqliteDataOwnageUnitOfWork(ISqlLiteInfo databaseInfo) : this(new SqliteDataOwnageContext(databaseInfo)) { }

        private SqliteDataOwnageUnitOfWork(SqliteDataOwnageContext context) : base(context)
        {
            Acls = new AclRepository(context);
            Workspaces = new WorkspaceRepository(context);
            WorkspaceLocations = new WorkspaceLocationRepository(context);
        }
    }
}
