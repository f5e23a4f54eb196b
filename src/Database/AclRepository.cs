using System;
using System.Linq;
using DB.Repository;
using SyncLib.Database;
using System.Collections.Generic;

namespace SyncLib.Database {

    /// <summary>
    /// Represents the repository to determine whether a user has access to a workspace or directory
    /// </summary>
    public class AclRepository : Repository<Acl>, IAclRepository
    {
        public AclRepository(DB.NmdContext context) : base(context) { }
        /// <summary>
        /// Pass in list of Account names, if the users has multiple profiles, since acl checking should reveal
        /// if each users profile
        /// </summary>
        /// <param name="pAccountNames"></param>
        /// <param name="pWorkspaceName"></param>
        /// <returns></returns>
        public List<string> GetPaths(List<string> pAccountNames, string pWorkspaceName)
        {
            // Returned empty when no ACL matches.
            var paths = new List<string>();
            var acls = this.Get(pAccountNames, pWorkspaceName);
            if (acls.Count() == 0)
                return paths;
            else
            {
                foreach (var acl in acls)
                {
                    // A null, empty or "/" path means access to the whole workspace. The narrower
                    // paths gathered so far are dropped, and the returned list holds only that one
                    // entry, which may itself be null.
                    if (acl.Path == null || acl.Path == "/" || acl.Path == string.Empty)
                    {
                        Log.Debug(pAccountNames.Count + "USERS have FULL ACCESS on WORKSPACE: " + pWorkspaceName);
                        paths.Clear();
                        paths.Add(acl.Path);
                        return paths;
                    }
                    paths.Add(acl.Path);
                }
                return paths;
            }
        }

        public List<Acl> Get(List<string> pAccounts, string pWorkspaceName)
        {
            // LicenseExpired and None ACLs grant nothing here, so they are left out of the paths.
            return Find(a => pAccounts.Contains(a.AccountName) && a.WorkspaceName == pWorkspaceName && a.AccessType != "LicenseExpired" && a.AccessType != "None").ToList();
        }

        /// <summary>
        /// Checks whether the user has access to the workspace, and whether the user is allowed to read/write the
        /// file the client has reported an event for
        /// </summary>
        /// <param name="pWorkspaceName">Workspace to check for read, write access</param>
        /// <param name="pAccounts">UserAccounts List</param>
        /// <param name="pPath">Full server Path to check for write/read access</param>
        /// <param name="pRequiredAccess">Either ReadOnly or ReadWrite</param>
        /// <returns></returns>
        public bool HasAccessOnWorkspace(string pWorkspaceName, List<string> pAccounts, string pPath, RequiredAccess pRequiredAccess)
        {
            try
            {
                // Unlike Get, this does not filter by access type. LicenseExpired, None and
                // unknown types fall through the switch below and grant nothing.
                var workspaceAcls = Find(a => pAccounts.Contains(a.AccountName) && a.WorkspaceName == pWorkspaceName).ToList();
                if (workspaceAcls.Count == 0)
                {
                    return false;
                }
                else
                {
                    //Done to check if user has access to a folder in the workspace, not whole workspace
                    workspaceAcls = workspaceAcls.Where(a => string.IsNullOrEmpty(a.Path) || pPath == a.Path || pPath.StartsWith(a.Path + System.IO.Path.DirectorySeparatorChar, StringComparison.CurrentCulture)).ToList();
                    // Matching paths are the ACL path itself or anything beneath it. The separator
                    // is appended so that an ACL on "a" does not match "ab". Any one granting ACL
                    // is enough, so the order of ACLs does not matter.
                    foreach (Acl acl in workspaceAcls)
                    {
                        switch (acl.AccessType)
                        {
                            // ReadWrite satisfies every required access level.
                            case "ReadWrite":
                                return true;
                            case "ReadOnly":
                                // ReadOnly covers ReadOnly and PreviewOnly requests but not
                                // ReadWrite.
                                if (pRequiredAccess.ToString() == "ReadOnly" || pRequiredAccess.ToString() == "PreviewOnly")
                                {
                                    return true;
                                }
                                break;
                            case "PreviewOnly":
                                if (pRequiredAccess.ToString() == "PreviewOnly")
                                {
                                    return true;
                                }
                                break;
                        }
                    }
                    return false;
                }
            }
            catch (Exception e)
            {
                // Any failure while checking denies access rather than granting it.
                Log.Error("Error getting permissions: " + e.Message);
                return false;
            }
        }
        
    }
}
