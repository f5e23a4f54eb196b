/*
 * Workspace repository that adds a lookup by exact name to the generic repository.
 */
namespace SyncLib.Database {
    using DB;
    using DB.Repository;
    using log4net;
    using Microsoft.EntityFrameworkCore;
    using System.Linq;
    using System.Linq.Expressions;

    public class WorkspaceRepository : Repository<Workspace>, IWorkspaceRepository {
        public WorkspaceRepository(BraberiaContext context)
            : base(context) {
        }

        /// <summary>
        /// Returns null when no name matches; with duplicate names, no ordering here fixes which
        /// one is returned.
        /// </summary>
        public Workspace GetByName(string pWorkspaceName) {
            return Find(w => w.Name == pWorkspaceName).FirstOrDefault();
        }
    }
}
