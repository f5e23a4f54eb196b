using DB.Repository;
using System.Collections.Generic;

namespace SyncLib.Database
{
    public interface IAclRepository : IRepository<Acl>
    {
        /// <summary>
        /// Results cover only the named workspace and the given accounts.
        /// </summary>
        List<string> GetPaths(List<string> pAccountNames, string pWorkspaceName);

        /// <summary>
        /// Returns the ACLs for the provided list of account names.
        /// </summary>
        /// <param name="pAccountNames"></param>
        /// <returns></returns>
        List<Acl> Get(List<string> pAccountNames, string pWorkspaceName);

        /// <summary>
        /// The caller states the level needed, either ReadOnly or ReadWrite.
        /// </summary>
        bool HasAccessOnWorkspace(string pWorkspaceName, List<string> pAccounts, string pPath, RequiredAccess pRequiredAccess);
    }
}
