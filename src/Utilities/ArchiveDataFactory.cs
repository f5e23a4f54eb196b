using System.Collections.Generic;
using log4net;

namespace SyncLib.Utilities
{
    /// <summary>
    /// The sync log of a workspace and the accounts the program syncs with
    /// </summary>
    public class ArchiveDataFactory : IArchiveDataFactory
    {
        private readonly string _WorkspaceName;
        private readonly List<string> _Accounts;

        public ArchiveDataFactory(string nmsa, List<string> accounts)
        {
            _WorkspaceName = nmsa;
            _Accounts = accounts;
        }

        public ILog GetLog()
        {
            return LogManager.GetLogger(typeof(ArchiveDataFactory).Assembly, "Sync." + _WorkspaceName);
        }

        public List<string> GetAccounts()
        {
            return new List<string>(_Accounts);
        }
    }
}
