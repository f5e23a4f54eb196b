using System.Linq;
using DB.Repository;
using SyncLib.Database;
using DB;

namespace SyncLib.Database {
    /// <summary>
    /// Represents the repository to look up the location entry of a workspace
    /// </summary>
    public class WorkspaceLocationRepository : Repository<WorkspaceLocation>, IWorkspaceLocationRepository
    {
        public WorkspaceLocationRepository(NmdContext context) : base(context) { }
        public WorkspaceLocation GetWorkspaceLocation(string pWorkspaceName, string pLocationId)
        {
            // Returns the first row matching both names exactly, or null when none; any further
            // matching rows are ignored.
            return Find(w => w.WorkspaceName == pWorkspaceName && w.LocationId == pLocationId).FirstOrDefault();
        }

    }
}
