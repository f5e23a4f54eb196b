/*
 * Stores notifications, lists them per workspace name and builds a name from a given prefix.
 */
using System.Collections.Generic;
using DB.Repository;

namespace SyncLib.Database
{
	public interface INotificationRepository : IRepository<Notification>
	{
		List<Notification> GetByWorkspaceName(string pWorkspaceName);

		string GenerateName(string pPrefix);
	}
}
