/*
 * Builds the server's replica of a workspace for one client location. It looks the workspace up in
 * the DataOwnage database and records the workspace and location pair the first time it sees it.
 * It then opens a WorkspaceReplica whose archive and temp folder sit under the data folder, keyed
 * by the workspace name's MD5.Generate value and the location id. The replica's full archive is
 * indexed before it is returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DB.Context;
using SyncLib.Database;
using SyncLib.Ioc;
using SyncLib.Messaging.Enum;
using SyncLib.Utilities;
using Unity;

namespace SyncLib.Replica
{
    /// <summary>
    /// Gives the server's replica of a workspace for a location, its archive indexed, under the server's data folder
    /// </summary>
    public class WorkspaceReplicaFactory : ILocalReplicaFactory
    {
        private readonly string _DataPath;

        public WorkspaceReplicaFactory(string pDataPath)
        {
            _DataPath = pDataPath;
        }

        public string GetArchivePath(string pWorkspaceName, string pLocationId)
        {
            // With a data path of /data and location id L, the archive is
            // /data/archives/<MD5.Generate of the name>/L.db.
            return Path.Combine(_DataPath, "archives", MD5.Generate(pWorkspaceName), pLocationId + ".db");
        }

        public ILocalReplica GetReplica(string pWorkspaceName, string pLocationId, List<string> pAccountNames)
        {
            string workspacePath;
            using (var uow = SynclibContainer.Get().Resolve<IDataOwnageUnitOfWork>())
            {
                var workspace = uow.Workspaces.GetByName(pWorkspaceName);
                // An unknown workspace fails with WorkspaceNotFound before anything is written.
                if (workspace == null)
                    throw new SyncException(ResponseCode.WorkspaceNotFound, "Unknown workspace " + pWorkspaceName);
                workspacePath = workspace.Path;
                if (uow.WorkspaceLocations.GetWorkspaceLocation(pWorkspaceName, pLocationId) == null)
                {
                    uow.WorkspaceLocations.Add(new WorkspaceLocation(pWorkspaceName, pLocationId));
                    // The database is committed only when a new location row was added.
                    uow.Complete();
                }
            }
            string archive = GetArchivePath(pWorkspaceName, pLocationId);
            string temp = Path.Combine(_DataPath, "temp", MD5.Generate(pWorkspaceName), pLocationId);
            // Only the archive's folder is created here; the temp folder is not.
            Directory.CreateDirectory(Path.GetDirectoryName(archive));
            // pLocationId must parse as a Guid. The location row may already be stored when
            // Guid.Parse runs.
            var replica = new WorkspaceReplica(new LocalReplicaInitializer
            {
                LocationId = Guid.Parse(pLocationId),
                Root = new DirectoryInfo(workspacePath),
                WorkspaceName = pWorkspaceName,
                Info = new SqliteInfo(archive),
                Filter = new PathFilter(workspacePath, temp, archive),
                TempDirectoryPath = temp
            }, pAccountNames, this);
            // Each call indexes the whole archive before handing back the replica.
            replica.IndexFullArchive();
            return replica;
        }
    }
}
