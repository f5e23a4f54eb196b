/*
 * A workspace store with one extra lookup, by workspace name.
 */
using DB.Repository;

namespace SyncLib.Database
{
	public interface IWorkspaceRepository : IRepository<Workspace>
	{
		Workspace GetByName(string pWorkspaceName);
	}
}
