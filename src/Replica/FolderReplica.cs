using System;
using System.Collections.Generic;
using System.IO;
using log4net;
using NomadeskLibrsync.NomadeskFile;
using SyncLib.Database;
using SyncLib.Ioc;
using SyncLib.Node;
using SyncLib.Syncing;
using SyncLib.Utilities;
using Unity.Resolution;

namespace SyncLib.Replica
{
    /// <summary>
    /// A local replica over a folder: its archive, kept by the index queue, and its file system actions
    /// </summary>
    public class FolderReplica : LocalReplica
    {
        private readonly ILog _SyncLog;
        private readonly IArchiveDataFactory _DataFactory;

        protected IVirusScanningTask VirusScanner { get; set; } = new DummyVirusScanningTask();

        /// <summary>
        /// The root is normalized before the base constructor stores it.
        /// </summary>
        public FolderReplica(LocalReplicaInitializer pInitializer)
            : base(new LocalDirectoryNode(new LocalRootNode(new DirectoryInfo(PathHelper.NormalizeAbsolutePath(pInitializer.Root.FullName)))))
        {
            LocationId = pInitializer.LocationId;
            WorkspaceName = pInitializer.WorkspaceName;
            DbInfo = pInitializer.Info;
            PathFilter = pInitializer.Filter;
            // A trailing separator is added because FileSystemHelper appends temp file names
            // directly to this path.
            TempDirectoryPath = PathHelper.NormalizeAbsolutePath(pInitializer.TempDirectoryPath) + Path.DirectorySeparatorChar;
            // The override name must match the factory's constructor parameter exactly, or the
            // workspace name is not passed in.
            _DataFactory = SynclibContainer.Get().Resolve<IArchiveDataFactory>(new ParameterOverrides { { "nmsa", WorkspaceName } });
            _SyncLog = _DataFactory.GetLog();

            // Must come after TempDirectoryPath is set, because the helper copies it and creates
            // that directory. It throws a SyncException if creation fails.
            _ClientFileSystemActions = new FileSystemHelper(this);
            // The archive applies path filtering only when a filter was supplied.
            Archive = new Archive.Archive(this, DbInfo, _ClientFileSystemActions) { UsePathFilter = PathFilter != null };
            SyncTimers = new SyncTimerComponent(_SyncLog, DbInfo);
            // The replica and its archive share one timer component.
            Archive.SyncTimers = SyncTimers;
            // Archive indexing events are re-raised as this replica's events.
            Archive.IndexingStarted += InvokeIndexStarted;
            Archive.IndexingCompleted += InvokeIndexCompleted;
            // Started last, because the queue reader calls Archive.StartIndex.
            StartReadingQueue();
        }

        /// <summary>
        /// True while paths wait in the index queue or the archive is being indexed
        /// </summary>
        public bool IsIndexing => _queue.Count > 0 || Archive.IsUpdating;

        public override void LogSyncInfo(string info)
        {
            _SyncLog.Info(info);
        }

        public override void LogError(string info, Exception ex)
        {
            _SyncLog.Error(info, ex);
        }

        public override List<string> GetAccounts()
        {
            return _DataFactory.GetAccounts();
        }

        #region Getters

        public override bool NodeExists(string pRelativePath) => Archive.NodeExists(pRelativePath);

        public override INodeInfo GetNode(string pRelativePath) => Archive.GetNode(pRelativePath);

        public override List<INodeInfo> GetNodes(string pRelativePath) => Archive.GetNodes(pRelativePath);

        public override IFileNode GetFileNode(string pRelativePath) => Archive.GetFileNode(pRelativePath);

        public override IDirectoryNode GetDirectoryNode(string pRelativePath) => Archive.GetDirectoryNode(pRelativePath);

        public override List<IFileNode> GetFiles(string pRelativePath) => Archive.GetFiles(pRelativePath);

        public override List<IDirectoryNode> GetDirectories(string pRelativePath) => Archive.GetDirectories(pRelativePath);

        public override byte[] GetFile(IFileNode pNode, long pStartByte, long pEndByte) => Archive.GetFile(pNode, pStartByte, pEndByte);

        /// <summary>
        /// Signatures and deltas are computed from the file on disk, not through the archive.
        /// </summary>
        public override NmdFileSignature GetFileSignature(string pRelativePath) => _ClientFileSystemActions.GetFileSignature(pRelativePath);

        public override NmdFileDelta GetFileDelta(string pRelativePath, NmdFileSignature signature) => _ClientFileSystemActions.GetFileDelta(pRelativePath, signature);

        #endregion

        #region Sync

        public override List<Event> GetNewEvents() => Archive.GetNewEvents();

        public override Tuple<bool, string> SyncRequest() => Archive.SyncRequest();

        public override Tuple<bool, string> FullSyncRequired() => Archive.FullSyncRequired();

        /// <summary>
        /// Only the event's path is passed on to the archive.
        /// </summary>
        public override void EventHandled(Event @event) => Archive.ClearEvent(@event.Path);

        #endregion

        #region Actions

        public override void Delete(string pRelativePath, NodeType pNodeType) => Archive.Delete(pRelativePath, pNodeType);

        public override void AddFile(IFileNode pNode, IReplica pRemoteReplica, Action LoadCompleted = null) => Archive.AddFile(pNode, pRemoteReplica, VirusScanner, LoadCompleted);

        public override void UpdateFile(IFileNode pNode, IReplica pRemoteReplica, Action LoadCompleted = null) => Archive.UpdateFile(pNode, pRemoteReplica, VirusScanner, LoadCompleted);

        public override void UpdateFileRsync(IFileNode pNode, IReplica pRemoteReplica, NmdFileDelta delta, Action LoadCompleted = null) => Archive.UpdateFileRsync(pNode, pRemoteReplica, delta, LoadCompleted);

        public override void AddDirectory(IDirectoryNode pNode) => Archive.AddDirectory(pNode);

        public override void UpdateNode(INodeInfo pNode) => Archive.UpdateNode(pNode);

        #endregion
    }
}
