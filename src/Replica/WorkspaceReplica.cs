using System;
using System.Collections.Generic;
using System.Linq;
using DB.Context;
using NomadeskLibrsync.NomadeskFile;
using SyncLib.Database;
using SyncLib.Ioc;
using Unity;
using Unity.Resolution;

namespace SyncLib.Replica
{
    /// <summary>
    /// The server's replica of a workspace for one location: the workspace folder with an archive of its own.
    /// Access follows the ACLs of the location's accounts; each change is handed as an event to the archives
    /// of the other locations of the workspace.
    /// </summary>
    public class WorkspaceReplica : FolderReplica
    {
        /// <summary>
        /// Kept by reference, so changes the caller makes to the list later also change the access
        /// checks.
        /// </summary>
        private readonly List<string> _Accounts;
        private readonly WorkspaceReplicaFactory _Factory;

        /// <summary>True once this replica changed the workspace</summary>
        public bool WorkspaceChanged { get; private set; }

        public WorkspaceReplica(LocalReplicaInitializer pInitializer, List<string> pAccounts, WorkspaceReplicaFactory pFactory)
            : base(pInitializer)
        {
            _Accounts = pAccounts;
            _Factory = pFactory;
        }

        public override List<string> GetAccounts()
        {
            // Returns a copy, so callers cannot alter the account list that access is checked
            // against.
            return new List<string>(_Accounts);
        }

        public override bool HasAccess(string pRelativePath, RequiredAccess pAccessType)
        {
            // A unit of work is opened for each call and disposed before the method returns.
            using (var uow = SynclibContainer.Get().Resolve<IDataOwnageUnitOfWork>())
            {
                // A null path is checked as the empty path.
                return uow.Acls.HasAccessOnWorkspace(WorkspaceName, _Accounts, pRelativePath ?? "", pAccessType);
            }
        }

        public override void Delete(string pRelativePath, NodeType pNodeType)
        {
            // The change is recorded only after the base call returns. If the base throws, no
            // event reaches the other archives.
            base.Delete(pRelativePath, pNodeType);
            RecordChange(pRelativePath, EventType.Deleted, pNodeType);
        }

        public override void AddFile(IFileNode pNode, IReplica pRemoteReplica, Action LoadCompleted = null)
        {
            base.AddFile(pNode, pRemoteReplica, LoadCompleted);
            RecordChange(pNode.RelativePath, EventType.New, NodeType.File);
        }

        public override void UpdateFile(IFileNode pNode, IReplica pRemoteReplica, Action LoadCompleted = null)
        {
            base.UpdateFile(pNode, pRemoteReplica, LoadCompleted);
            RecordChange(pNode.RelativePath, EventType.DataUpdated, NodeType.File);
        }

        public override void UpdateFileRsync(IFileNode pNode, IReplica pRemoteReplica, NmdFileDelta delta, Action LoadCompleted = null)
        {
            base.UpdateFileRsync(pNode, pRemoteReplica, delta, LoadCompleted);
            RecordChange(pNode.RelativePath, EventType.DataUpdated, NodeType.File);
        }

        public override void AddDirectory(IDirectoryNode pNode)
        {
            base.AddDirectory(pNode);
            RecordChange(pNode.RelativePath, EventType.New, NodeType.Directory);
        }

        public override void UpdateNode(INodeInfo pNode)
        {
            base.UpdateNode(pNode);
            RecordChange(pNode.RelativePath, EventType.PropertiesUpdated, pNode.Type);
        }

        /// <summary>
        /// Adds the change to the archive of every other location that has synced the workspace
        /// </summary>
        private void RecordChange(string pRelativePath, EventType pEventType, NodeType pNodeType)
        {
            // Set before the lookup, so it stays true even if writing to another location's
            // archive fails.
            WorkspaceChanged = true;
            List<string> locations;
            using (var uow = SynclibContainer.Get().Resolve<IDataOwnageUnitOfWork>())
            {
                // Lists every location of the workspace, including this one.
                locations = uow.WorkspaceLocations.Find(w => w.WorkspaceName == WorkspaceName).Select(w => w.LocationId).ToList();
            }
            // Skips this replica's own location. Location ids are stored as strings, so the Guid
            // is compared as text.
            foreach (var location in locations.Where(l => l != LocationId.ToString()))
            {
                var info = new ServerEventInfo(pEventType, pNodeType, pRelativePath) { WorkspaceName = WorkspaceName, LocationId = LocationId };
                // Each location's archive is opened on its own, at the path the factory gives. An
                // exception at one location stops recording for the locations after it.
                using (var archive = SynclibContainer.Get().Resolve<IArchiveUnitOfWork>("base",
                    new ParameterOverride("databaseInfo", new SqliteInfo(_Factory.GetArchivePath(WorkspaceName, location)))))
                {
                    archive.Events.Create(pRelativePath, info);
                    archive.Complete();
                }
            }
        }
    }
}
