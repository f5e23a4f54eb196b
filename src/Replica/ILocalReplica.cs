/*
 * Local side of a replica. To IReplica it adds a root DirectoryNode, an archive, a location ID, a
 * path filter, a temp directory path and database info, plus events for indexing start and
 * completion. Changed paths are passed in as IReplicaEvent items through AddPathsToQueue, and
 * Close takes a flag that asks to cancel indexing.
 */
using System;
using System.Collections.Generic;
using SyncLib.Archive;
using SyncLib.Database;
using SyncLib.Node;
using SyncLib.Syncing;
using SyncLib.Utilities;
using DB.Context;


namespace SyncLib.Replica
{
    public interface ILocalReplica : IReplica
    {
        DirectoryNode Root { get; }

        IArchive Archive { get; }

		Guid LocationId { get; }
		PathFilter PathFilter { get; }

		string TempDirectoryPath { get; }

		IDbInfo DbInfo { get;  }

        event EventHandler IndexingCompleted;

        event EventHandler IndexingStarted;

        void AddPathsToQueue(List<IReplicaEvent> pChangedPaths);

        void Close(bool pCancelIndexing);

        List<String> GetAccounts();

        /// <summary>
        /// Access is checked for one relative path against a RequiredAccess value.
        /// </summary>
        bool HasAccess(string pRelativePath, RequiredAccess pAccessType);
        

       
    }
}
