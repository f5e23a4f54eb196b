using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using DB.Context;
using log4net;
using SyncLib.Database;
using SyncLib.Ioc;
using SyncLib.Messaging;
using SyncLib.Messaging.Enum;
using SyncLib.Messaging.Messages;
using SyncLib.Node;
using SyncLib.Replica;
using SyncLib.Syncing;
using SyncLib.Utilities;
using Unity;
using Unity.Resolution;
using Req = SyncLib.Messaging.Messages.Request;
using Res = SyncLib.Messaging.Messages.Response;

namespace SyncLib.Client
{
    /// <summary>
    /// Keeps a folder in sync with a server workspace: the folder's replica, kept by a file system watcher,
    /// and a connection that is signed in and subscribed to the workspace. It syncs at start, after local
    /// changes settle and on each WorkspaceUpdated event, and answers the server's requests during a sync.
    /// </summary>
    public sealed class SyncFolder : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(SyncFolder));

        /// <summary>How long local changes must rest before a sync starts</summary>
        public static TimeSpan SettleTime { get; set; } = TimeSpan.FromSeconds(1);

        private readonly FolderReplica _Replica;
        private readonly SyncClient _Client;
        private readonly FileSystemWatcher _Watcher;
        private readonly EventHelper _EventHelper;
        private readonly AutoResetEvent _SyncWanted = new AutoResetEvent(true);
        private readonly Thread _SyncThread;
        private readonly List<IReplicaEvent> _Deferred = new List<IReplicaEvent>();
        private volatile bool _Stopping;
        private bool _Syncing;
        private DateTime _LastLocalChange = DateTime.MinValue;

        public string Folder { get; }

        /// <summary>The result of the last sync</summary>
        public SyncResult? LastResult { get; private set; }

        public SyncFolder(string pHost, int pPort, string pWorkspaceName, string pFolder, string pAccount, string pToken)
        {
            Folder = PathHelper.NormalizeAbsolutePath(Path.GetFullPath(pFolder));
            string meta = Path.Combine(Folder, ".synclib");
            Directory.CreateDirectory(meta);
            string archive = Path.Combine(meta, "archive.db");
            var info = new SqliteInfo(archive);
            _Replica = new FolderReplica(new LocalReplicaInitializer
            {
                LocationId = GetLocationId(info),
                Root = new DirectoryInfo(Folder),
                WorkspaceName = pWorkspaceName,
                Info = info,
                Filter = new PathFilter(Folder, meta, archive),
                TempDirectoryPath = meta
            });
            _EventHelper = new EventHelper(_Replica, info);

            _Client = new SyncClient();
            _Client.messageReceived += OnMessageReceived;
            try
            {
                _Client.ConnectAsync(pHost, pPort, new ClientInfo(_Replica.LocationId.ToString(), typeof(SyncFolder).Assembly.GetName().Version, LocationType.Desktop, Environment.MachineName), null);
                for (int i = 0; i < 300 && _Client.Status == ConnectionStatus.Connecting; i++)
                    Thread.Sleep(100);
                if (_Client.Status != ConnectionStatus.Connected)
                    throw new IOException($"Could not connect to {pHost}:{pPort}");
                _Client.Request<Res.ACK>(new Req.Auth(pAccount, pToken)).Wait();
                var subscribed = _Client.Subscribe(new SyncLib.Messaging.Messages.Events.Subscribe.WorkspaceUpdated(pWorkspaceName, "")).Result;
                if (subscribed.Status != ResponseCode.Success)
                    throw new SyncException(subscribed.Status, "Subscribing to workspace " + pWorkspaceName + " failed");
            }
            catch
            {
                // a refused start ends the replica's index queue and the connection
                _Replica.Close(true);
                _Client.Close();
                throw;
            }

            _Watcher = new FileSystemWatcher(Folder) { IncludeSubdirectories = true };
            _Watcher.Created += (sender, e) => OnLocalChange(e.FullPath, ReplicaEventType.New);
            _Watcher.Changed += (sender, e) => OnLocalChange(e.FullPath, ReplicaEventType.DataUpdated);
            _Watcher.Deleted += (sender, e) => OnLocalChange(e.FullPath, ReplicaEventType.Deleted);
            _Watcher.Renamed += (sender, e) =>
            {
                OnLocalChange(e.OldFullPath, ReplicaEventType.Deleted);
                OnLocalChange(e.FullPath, ReplicaEventType.New);
            };
            _Watcher.EnableRaisingEvents = true;

            lock (_Deferred)
            {
                _Deferred.AddRange(GetOfflineChanges());
                CreateEvents();
            }
            _SyncThread = new Thread(SyncLoop) { IsBackground = true, Name = "Sync " + pWorkspaceName };
            _SyncThread.Start();
        }

        /// <summary>
        /// The location id of this folder, kept in its archive so that a restart is the same location
        /// </summary>
        private static Guid GetLocationId(IDbInfo pInfo)
        {
            using (var archive = SynclibContainer.Get().Resolve<IArchiveUnitOfWork>("base", new ParameterOverride("databaseInfo", pInfo)))
            {
                var setting = archive.Settings.GetByName("LocationId");
                if (setting != null)
                    return Guid.Parse(setting.Value);
                var id = Guid.NewGuid();
                archive.Settings.SetByName("LocationId", id);
                archive.Complete();
                return id;
            }
        }

        /// <summary>
        /// What changed in the folder while the program was stopped, as the watcher would have told it: a path on
        /// disk and not in the archive is New, a file unlike its archive node DataUpdated, an archive node gone Deleted
        /// </summary>
        private List<IReplicaEvent> GetOfflineChanges()
        {
            var disk = new FileSystemHelper(_Replica);
            var changes = new List<IReplicaEvent>();
            var directories = new Stack<string>(new[] { "" });
            while (directories.Count > 0)
            {
                string directory = directories.Pop();
                var archived = _Replica.GetNodes(directory);
                var present = _Replica.PathFilter.Filter(disk.GetNodes(directory));
                foreach (var node in present)
                {
                    var old = archived.Find(n => n.RelativePath == node.RelativePath);
                    if (old == null)
                        changes.Add(new ReplicaEvent(node.RelativePath, node.Path, ReplicaEventType.New));
                    else if (node is IFileNode file && old is IFileNode oldFile && !file.Equals(oldFile))
                        changes.Add(new ReplicaEvent(node.RelativePath, node.Path, ReplicaEventType.DataUpdated));
                    if (node.Type == NodeType.Directory)
                        directories.Push(node.RelativePath);
                }
                foreach (var node in archived.FindAll(n => !present.Exists(p => p.RelativePath == n.RelativePath)))
                    changes.Add(new ReplicaEvent(node.RelativePath, node.Path, ReplicaEventType.Deleted));
            }
            return changes;
        }

        private void OnMessageReceived(ISyncClient pClient, Message pMessage)
        {
            if (pMessage is SyncLib.Messaging.Messages.Events.Event.WorkspaceUpdated updated)
            {
                Log.Info("Workspace " + updated.WorkspaceName + " was updated by " + updated.LocationID);
                _SyncWanted.Set();
            }
            else
            {
                MessageHandler.Handle(pClient, pMessage);
            }
        }

        private void OnLocalChange(string pFullPath, ReplicaEventType pType)
        {
            if (_Replica.PathFilter.Filter(pFullPath, true))
                return;
            if (pType == ReplicaEventType.DataUpdated && Directory.Exists(pFullPath))
                return;
            string relative = PathHelper.NormalizeRelativePath(pFullPath.Substring(Folder.Length));
            lock (_Deferred)
            {
                _Deferred.Add(new ReplicaEvent(relative, pFullPath, pType));
                if (!_Syncing)
                    CreateEvents();
            }
        }

        /// <summary>
        /// Hands the changes seen to the event archive and the index queue. A change that the archive already
        /// holds was made by a sync, not in the folder: while a sync runs, changes wait for it to end.
        /// </summary>
        private void CreateEvents()
        {
            var events = _Deferred.FindAll(e => !MadeBySync(e));
            _Deferred.Clear();
            if (events.Count == 0)
                return;
            _EventHelper.CreateEvents(events);
            _Replica.AddPathsToQueue(events);
            _LastLocalChange = DateTime.Now;
            _SyncWanted.Set();
        }

        private bool MadeBySync(IReplicaEvent pEvent)
        {
            var archived = _Replica.GetNode(pEvent.Path);
            if (pEvent.EventType == ReplicaEventType.Deleted)
                return archived == null;
            if (archived == null)
                return false;
            if (archived.Type == NodeType.Directory)
                return Directory.Exists(pEvent.FullPath);
            return File.Exists(pEvent.FullPath) && new LocalFileNode(_Replica.Root.Root, new FileInfo(pEvent.FullPath)).Equals((IFileNode)archived);
        }

        private void SyncLoop()
        {
            while (!_Stopping)
            {
                _SyncWanted.WaitOne();
                // let local changes settle and the index queue run dry
                while (!_Stopping && (DateTime.Now - _LastLocalChange < SettleTime || _Replica.IsIndexing))
                    Thread.Sleep(100);
                if (_Stopping)
                    break;
                lock (_Deferred)
                    _Syncing = true;
                try
                {
                    LastResult = new SyncRun(_Replica, _Client).Run();
                    if (LastResult == SyncResult.SyncNotAllowedByRemote)
                    {
                        // another location is syncing the workspace: try again shortly
                        Thread.Sleep(SettleTime);
                        _SyncWanted.Set();
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Sync failed", e);
                }
                lock (_Deferred)
                {
                    _Syncing = false;
                    CreateEvents();
                }
            }
        }

        public void Dispose()
        {
            _Stopping = true;
            _SyncWanted.Set();
            _Watcher.Dispose();
            _SyncThread.Join(TimeSpan.FromMinutes(1));
            _Replica.Close(true);
            _Client.Close();
        }
    }
}
