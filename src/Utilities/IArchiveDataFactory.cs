/*
 * Supplies a log4net logger and the list of account names.
 */
using System.Collections.Generic;
using log4net;

namespace SyncLib.Utilities
{
    public interface IArchiveDataFactory
    {
        ILog GetLog();

        List<string> GetAccounts();
    }
}
