using DB.Context;

namespace SyncLib.Database
{
    /// <summary>
    /// The server's DataOwnage database (workspaces, ACLs, workspace locations) in a SQLite file
    /// </summary>
    public class SqliteDataOwnageContext : DataOwnageContext
    {
        public SqliteDataOwnageContext(ISqlLiteInfo databaseInfo) : base(databaseInfo) { }
    }
}
