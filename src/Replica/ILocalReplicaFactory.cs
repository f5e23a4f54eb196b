/*
 * Builds an ILocalReplica for one workspace, one location ID string and a list of account names.
 */
using System.Collections.Generic;

namespace SyncLib.Replica
{
	public interface ILocalReplicaFactory
	{
		ILocalReplica GetReplica(string pWorkspaceName, string pLocationId, List<string> pAccountNames);
	}
}
