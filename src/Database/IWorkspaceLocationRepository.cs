/*
 * Looks up a WorkspaceLocation by workspace name and location ID, with both passed as strings.
 */
using DB.Repository;

namespace SyncLib.Database
{
    public interface IWorkspaceLocationRepository : IRepository<WorkspaceLocation>
    {
        WorkspaceLocation GetWorkspaceLocation(string pWorkspaceName, string pLocationId);
    }
}
