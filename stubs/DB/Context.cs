// Stand-in for the DB data-access library (not served by any registry): database infos and
// the EF Core contexts over them. Only SQLite files are opened; IPostgressInfo exists for callers' signatures.
using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using DB.Context;

namespace DB.Context
{
    public interface IDbInfo
    {
    }

    public interface ISqlLiteInfo : IDbInfo
    {
        bool AutoDetectChangesEnabled { get; set; }

        bool ValidateOnSaveEnabled { get; set; }
    }

    public interface IPostgressInfo : IDbInfo
    {
    }

    public interface IBraberiaContext : IDisposable
    {
        int SaveChanges();
    }

    public class SqliteInfo : ISqlLiteInfo
    {
        public SqliteInfo(string pDatabasePath)
        {
            DatabasePath = pDatabasePath;
        }

        public string DatabasePath { get; private set; }

        public bool AutoDetectChangesEnabled { get; set; } = true;

        public bool ValidateOnSaveEnabled { get; set; } = true;
    }
}

namespace DB
{
    public class BraberiaContext : DbContext, IBraberiaContext
    {
        private static readonly HashSet<string> _CreatedDatabases = new HashSet<string>();

        protected IDbInfo DbInfo { get; private set; }

        public BraberiaContext(IDbInfo pDbInfo)
        {
            DbInfo = pDbInfo;
            if (DbInfo is ISqlLiteInfo sqlite)
                ChangeTracker.AutoDetectChangesEnabled = sqlite.AutoDetectChangesEnabled;
            var key = GetType().FullName + "|" + (DbInfo as SqliteInfo)?.DatabasePath;
            lock (_CreatedDatabases)
            {
                if (!_CreatedDatabases.Contains(key))
                {
                    Database.EnsureCreated();
                    _CreatedDatabases.Add(key);
                }
            }
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            if (DbInfo is SqliteInfo sqlite)
                optionsBuilder.UseSqlite("Data Source=" + sqlite.DatabasePath);
            else
                throw new NotSupportedException("Only SQLite databases are supported: " + DbInfo?.GetType().Name);
        }
    }

    public class NmdContext : BraberiaContext
    {
        public NmdContext(IDbInfo pDbInfo) : base(pDbInfo)
        {
        }
    }
}
