/*
 * Keeps a per-workspace database record of file and directory nodes and of sync events for one
 * local replica, and pairs it with disk operations done through IFileSystemActions. Each database
 * method resolves a fresh IArchiveUnitOfWork named "archive" from the container, keyed by the
 * database info and workspace name, and disposes it before returning; write methods call Complete
 * to commit. Event writes are announced through the static EventChanged, tagged with this replica.
 * File and directory methods act on disk first and then update the node row through
 * UpdateNode(parent, info), which looks up the parent in the database. Indexing runs in
 * ArchiveIndexHelper, whose start and completion events are re-raised with this archive as sender.
 */
using DB.Context;
using log4net;
using NomadeskLibrsync.NomadeskFile;
using SyncLib.Database;
using SyncLib.Ioc;
using SyncLib.Node;
using SyncLib.Replica;
using SyncLib.Syncing;
using SyncLib.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using Unity;
using Unity.Resolution;
namespace SyncLib.Archive
{
    /// <summary>
    /// Close is implemented explicitly, so callers reach it only through an IArchiveClosable
    /// reference, not through Archive or IArchive.
    /// </summary>
    public class Archive : IArchive, IArchiveClosable
    {
        /// <summary>
        /// Static, so one notifier is shared by every Archive instance; each notification carries
        /// the Replica so listeners can tell which workspace changed.
        /// </summary>
        public static EventChanges EventChanged { get; private set; } = new EventChanges();
        private static readonly ILog Log = LogManager.GetLogger(typeof(Archive));
        /// <summary>
        /// Per-workspace log obtained from the archive data factory in the constructor; it records
        /// node deletions and failures to read the last sync stamp.
        /// </summary>
        private ILog SyncLog;
        protected IDbInfo DbInfo { get; set; }
        public ILocalReplica Replica { get; private set; }
        protected IFileSystemActions FileSystemActions { get; set; }
        /// <summary>
        /// Built in the constructor with this archive, the filesystem actions and the database
        /// info, so it can only exist once those are assigned.
        /// </summary>
        protected ArchiveIndexHelper ArchiveIndexHelper { get; set; }
        public bool EnableAddEvent { get; set; }
        /// <summary>
        /// When true, every FilterIfNeeded overload routes through Replica.PathFilter; when false,
        /// lists pass through unchanged and single paths are never excluded.
        /// </summary>
        public bool UsePathFilter { get; set; }
        private bool _StopIndexing = false;
        private bool _CreateEvents = false;
        /// <summary>
        /// Optional; GetNewEvents reads SyncDstamp from it only when both this and the stamp are
        /// non-null.
        /// </summary>
        public ISyncTimerComponent SyncTimers { get; set; }
        public event EventHandler IndexingCompleted;
        public event EventHandler IndexingStarted;

        /// <summary>
        /// Reports the helper's state, so it reflects whichever full or partial index the helper is
        /// running.
        /// </summary>
        public bool IsUpdating
        {
            get
            {
                return ArchiveIndexHelper.IsUpdating;
            }
        }

        /// <summary>
        /// Checked by CreateEvents, CreateEvent and CreateEventIfParentExists, which return an
        /// empty list, null or nothing when it is false.
        /// </summary>
        public bool CanSaveEvents { get; set; } = true;
        public bool CanSaveNodes { get; set; } = true;
        /// <summary>
        /// Checked by DeleteEventByPath, DeleteEventByStatus, ClearEvent and ClearEvents; when
        /// false they return without opening the database or notifying listeners.
        /// </summary>
        public bool CanDeleteEvents { get; set; } = true;
        /// <summary>
        /// Checked only by DeleteNode(path, type); the overload taking a workspace and Delete's
        /// disk step do not consult it.
        /// </summary>
        public bool CanDeleteNodes { get; set; } = true;

        public Archive(ILocalReplica replica, IDbInfo info, IFileSystemActions pFilesystemActions)
        {
            // The replica is stored before the helper and data factory are set up because both
            // rely on its workspace name.
            this.Replica = replica;
            this.EnableAddEvent = true;
            this.DbInfo = info;
            this.FileSystemActions = pFilesystemActions;
            this.ArchiveIndexHelper = new ArchiveIndexHelper(this, FileSystemActions, DbInfo);
            // The helper's events are forwarded with this archive as sender, so subscribers never
            // see the helper object itself.
            this.ArchiveIndexHelper.IndexingStarted += (o, e) => { IndexingStarted?.Invoke(this, e); };
            this.ArchiveIndexHelper.IndexingCompleted += (o, e) => { IndexingCompleted?.Invoke(this, e); };

            // The "nmsa" override passes the workspace name to the factory's constructor, so the
            // log it returns is scoped to this workspace.
            var dataFactory = SynclibContainer.Get().Resolve<IArchiveDataFactory>(
                new ParameterOverrides
                {
                    { "nmsa", replica.WorkspaceName }
                });
            this.SyncLog = dataFactory.GetLog();
        }

        /// <summary>
        /// Returns the filtered list when UsePathFilter is on, otherwise the same list instance the
        /// caller passed in.
        /// </summary>
        private List<Database.Event> FilterIfNeeded(List<Database.Event> evnt)
        {
            if (this.UsePathFilter)
                return Replica.PathFilter.Filter(evnt);
            else
                return evnt;
        }

        private List<INodeInfo> FilterIfNeeded(List<INodeInfo> evnt)
        {
            if (this.UsePathFilter)
                return Replica.PathFilter.Filter(evnt);
            else
                return evnt;
        }

        private List<Database.Node> FilterIfNeeded(List<Database.Node> evnt)
        {
            if (this.UsePathFilter)
                return Replica.PathFilter.Filter(evnt);
            else
                return evnt;
        }

        /// <summary>
        /// A true result means the path is excluded; callers return early or skip the insert in
        /// that case, and with filtering off nothing is excluded.
        /// </summary>
        private bool FilterIfNeeded(string path)
        {
            if (this.UsePathFilter)
                return Replica.PathFilter.Filter(path, false);
            else
                return false;
        }

        private IEnumerable<string> FilterIfNeeded(IEnumerable<string> paths)
        {
            // Materialises the sequence with ToList only when filtering; otherwise the caller's
            // enumerable is returned as is, still unevaluated.
            if (this.UsePathFilter)
                return Replica.PathFilter.Filter(paths.ToList());
            else
                return paths;
        }

        public void StartFullIndex()
        {

            // Delegates entirely to the helper, which raises IndexingStarted and IndexingCompleted
            // through the handlers wired in the constructor.
            this.ArchiveIndexHelper.StartFullIndex();
            
        }

        public void StartIndex(IEnumerable<IReplicaEvent> pEvents)
        {
            this.ArchiveIndexHelper.StartIndex(pEvents);
        }

        public void StartIndex(Dictionary<IReplicaEvent, INodeInfo> pPaths)
        {
            // Only the dictionary values, the node infos, are indexed; the replica-event keys are
            // discarded.
            this.ArchiveIndexHelper.StartIndex(pPaths.Select(p => { return p.Value; }).ToList());
        }

        void IArchiveClosable.Close(bool pCancelIndexing)
        {
            // Cancellation only sets the flag; the vacuum below runs whether or not indexing is
            // cancelled.
            if (pCancelIndexing)
                this._StopIndexing = true;

            try
            {
                // Any failure opening the database or vacuuming is logged and swallowed so that
                // shutdown of the workspace continues.
                using (var archive = SynclibContainer.Get().Resolve<IArchiveUnitOfWork>("archive",
                    new ParameterOverrides
                    {
                        { "databaseInfo", this.DbInfo },
                        { "nmsa", this.Replica.WorkspaceName }
                    }))
                {
                    archive.Vacuum();
                }
            }
            catch (Exception e)
            {
                Log.Error("Error during Archive shutdown for " + this.Replica.WorkspaceName, e);
            }

        }

        public List<Database.Event> GetNewEvents()
        {
            // The empty list is replaced by the repository result; it is what would be returned
            // only if the query returned nothing assigned.
            List<Database.Event> events = new List<Database.Event>();
            using (var unitOfWork = SynclibContainer.Get().Resolve<IArchiveUnitOfWork>("archive",
                    new ParameterOverrides
                    {
                        { "databaseInfo", this.DbInfo },
                        { "nmsa", this.Replica.WorkspaceName }
                    }))
            {
                // Without a sync timer or a stamp, LastSyncTimer keeps whatever value the unit of
                // work already holds.
                if (this.SyncTimers != null)
                {
                    if (this.SyncTimers.SyncDstamp != null)
                    {
                        unitOfWork.LastSyncTimer = (DateTime)this.SyncTimers.SyncDstamp;
                    }
                }
                // Events are selected by workspace, this replica's location id as a string, and
                // its accounts; the path filter is not applied to this result.
                events = unitOfWork.Events.GetNewEvents(this.Replica.WorkspaceName, this.Replica.LocationId.ToString(), this.Replica.GetAccounts());
            }
            return events;
        }

        /// <summary>
        /// Delete a Node with the Specified Path and NodeType
        /// </summary>
        /// <param name="pRelativePath">Path to delete</param>
        /// <param name="pNodeType">Type of Node</param>
        public void DeleteNode(string pRelativePath, NodeType pNodeType)
        {
            // Removes only the database row; the file on disk is untouched, which is why Delete
            // pairs this with FileSystemActions.Delete.
            if (!CanDeleteNodes) return;
            using (var unitOfWork = SynclibContainer.Get().Resolve<IArchiveUnitOfWork>("archive",
                    new ParameterOverrides
                    {
                        { "databaseInfo", this.DbInfo },
                        { "nmsa", this.Replica.WorkspaceName }
                    }))
            {
                this.SyncLog.Debug(String.Format("node deleted {0}", pRelativePath));
                unitOfWork.Nodes.DeleteNode(pRelativePath, this.Replica.WorkspaceName, pNodeType);
                unitOfWork.Complete();
            }
        }

        public INodeInfo GetNode(string pRelativePath, bool pFromFilesystem = false)
        {
            // With pFromFilesystem the database is bypassed entirely and the node comes from disk.
            if (pFromFilesystem)
                return this.FileSystemActions.GetNode(pRelativePath);

            using (var unitOfWork = SynclibContainer.Get().Resolve<IArchiveUnitOfWork>("archive",
                    new ParameterOverrides
                    {
                        { "databaseInfo", this.DbInfo },
                        { "nmsa", this.Replica.WorkspaceName }
                    }))
            {
                var node = unitOfWork.Nodes.GetFirstByPath(pRelativePath, this.Replica.WorkspaceName);
                // A path with no row yields null, as does a row whose type is neither directory
                // nor file, by falling through to the final return.
                if (node == null)
                    return null;
                
                if (node.GetNodeType() == NodeType.Directory)
                {
                    // Each returned node is anchored to a new ArchiveRootNode built from the
                    // replica root path, so its location resolves against the live root.
                    return new ArchiveDirectoryNode(new ArchiveRootNode(this.Replica.Root.Path), node);
                }
                else if (node.GetNodeType() == NodeType.File)
                {
                    return new ArchiveFileNode(new ArchiveRootNode(this.Replica.Root.Path), node);
                }
            }
            return null;
        }

        public List<INodeInfo> GetNodes(string pRelativePath, bool pFromFilesystem = false)
        {

            // Filesystem mode returns disk nodes directly, with no Validate call and no account
            // filtering.
            if (pFromFilesystem)
                return this.FileSystemActions.GetNodes(pRelativePath);

            var nodes = new List<INodeInfo>();

            using (var unitOfWork = SynclibContainer.Get().Resolve<IArchiveUnitOfWork>("archive",
                    new ParameterOverrides
                    {
                        { "databaseInfo", this.DbInfo },
                        { "nmsa", this.Replica.WorkspaceName }
                    }))
            {
                // Rows come from GetNewNodes with the replica's accounts, so this returns only
                // what the repository treats as new under the path, not every child.
                var archiveNodes = unitOfWork.Nodes.GetNewNodes(pRelativePath, Replica.GetAccounts(), this.Replica.WorkspaceName);

                foreach (var archiveNode in archiveNodes)
                {
                    // Validate runs before the type check on every row; rows of any other type are
                    // validated and then skipped.
                    archiveNode.Validate();
                    if (archiveNode.GetNodeType() == NodeType.File)
                    {
                        nodes.Add(new ArchiveFileNode(new ArchiveRootNode(this.Replica.Root.Path), archiveNode));
                    }
                    else if (archiveNode.GetNodeType() == NodeType.Directory)
                    {
                        nodes.Add(new ArchiveDirectoryNode(new ArchiveRootNode(this.Replica.Root.Path), archiveNode));
                    }
                }
            }

            return nodes;
        }

        /// <summary>
        /// Update or Add a Filesystem and Replica Event to the Archive
        /// </summary>
        /// <param name="pParentNode">Parent of the Filesystem or Replica Event</param>
        /// <param name="pInfo">Event Info</param>
        public void UpdateNode(INodeInfo pParentNode, INodeInfo pInfo)
        {
            // A file node with no hash gets one computed from disk, at root plus separator plus
            // relative path, e.g. root C:\ws and a\b.txt give C:\ws\a\b.txt on Windows; the hash
            // is written into the caller's object.
            if (pInfo.Type == NodeType.File && string.IsNullOrWhiteSpace((pInfo as IFileNode).Hash))
            {
                IFileNode nodeFile = pInfo as IFileNode;
                nodeFile.Hash = HashCalculator.CalculateHashForFile(this.Replica.Root.Path + Path.DirectorySeparatorChar + pInfo.RelativePath);
            }

            using (var unitOfWork = SynclibContainer.Get().Resolve<IArchiveUnitOfWork>("archive", 
                    new ParameterOverrides
                    {   
                        { "databaseInfo", this.DbInfo },
                        { "nmsa", this.Replica.WorkspaceName }
                    }))
            {
                // Lookup is by relative path within this workspace only, so the same path in
                // another workspace is a separate row.
                var node = unitOfWork.Nodes.GetFirstByPath(pInfo.RelativePath, this.Replica.WorkspaceName);
                if (node == null)
                {
                    // The filter is applied to the parent's path, not the node's own, and only
                    // when inserting; an excluded parent means no new row is added and the method
                    // still commits.
                    if(!this.FilterIfNeeded(pParentNode.RelativePath))
                        unitOfWork.Nodes.Add(new Database.Node(pInfo, pParentNode.RelativePath, this.Replica.WorkspaceName));
                }
                else
                {
                    // Existing rows keep their stored parent path; only attributes and type are
                    // overwritten.
                    node.ReadOnly = pInfo.ReadOnly;
                    node.Hidden = pInfo.Hidden;
                    node.Type = pInfo.Type.ToString();
                    // Directories update just the flags and type; timestamps, size and hash are
                    // copied only for files.
                    if (pInfo.Type == NodeType.File)
                    {
                        node.Mtime = (pInfo as IFileNode).LastWriteTimeUtc;
                        node.Ctime = (pInfo as IFileNode).CreationTimeUtc;
                        node.Size = (pInfo as IFileNode).Size;
                        node.Hash = (pInfo as IFileNode).Hash;
                    }
                    unitOfWork.Nodes.Update(node);
                }

                // Commits whichever of insert or update happened; when the filter skipped the
                // insert there is nothing pending to commit.
                unitOfWork.Complete();
            }
        }

        /// <summary>
        /// Delete a Node with the Specified Path and NodeType
        /// </summary>
        /// <param name="pPath">Path to delete</param>
        /// <param name="pWorkspace">Sync Workspace</param>
        /// <param name="pType">Type of Node</param>
        public void DeleteNode(string pPath, string pWorkspace, NodeType pType)
        {
            // Unlike the two-argument overload, this one ignores CanDeleteNodes and writes no log
            // line; the unit of work is still opened for this replica's workspace while the delete
            // targets pWorkspace.
            using (var unitOfWork = SynclibContainer.Get().Resolve<IArchiveUnitOfWork>("archive",
                    new ParameterOverrides
                    {
                        { "databaseInfo", this.DbInfo },
                        { "nmsa", this.Replica.WorkspaceName }
                    }))
            {
                unitOfWork.Nodes.DeleteNode(pPath, pWorkspace, pType);
                unitOfWork.Complete();
            }
        }

        public bool NodeExists(string pRelativePath, bool pFromFilesystem = false)
        {
            // Filesystem mode checks disk existence; otherwise existence means a row with this
            // path in this workspace.
            if (pFromFilesystem)
                return this.FileSystemActions.NodeExists(pRelativePath);

            using (var unitOfWork = SynclibContainer.Get().Resolve<IArchiveUnitOfWork>("archive", 
                    new ParameterOverrides
                    {
                        { "databaseInfo", this.DbInfo },
                        { "nmsa", this.Replica.WorkspaceName }
                    }))
            {
                return (unitOfWork.Nodes.GetFirstByPath(pRelativePath, this.Replica.WorkspaceName) != null);
            }
        }

        /// <summary>
        /// Create events based on list of paths
        /// </summary>
        public List<Database.Event> CreateEvents(IEnumerable<string> paths, IEventInfo info)
        {
            // Returns an empty list rather than null when event saving is disabled, so callers can
            // iterate without a null check.
            if (!CanSaveEvents) return new List<Database.Event>();
            using (var unitOfWork = SynclibContainer.Get().Resolve<IArchiveUnitOfWork>("archive",
                    new ParameterOverrides
                    {
                        { "databaseInfo", this.DbInfo },
                        { "nmsa", this.Replica.WorkspaceName }
                    }))
            {
                // Paths are filtered before creation, so excluded paths get no event and are not
                // reported.
                paths = FilterIfNeeded(paths);
                var events = unitOfWork.Events.Create(paths, info);
                unitOfWork.Complete();
                // report
                EventChanged.InvokeEventsUpdated(this.Replica, events);
                return events;
            }
        }

        public Database.Event CreateEvent(string path, IEventInfo info)
        {
            // Null is returned both when saving is disabled and when the path is excluded by the
            // filter.
            if (!CanSaveEvents)
                return null;

            if (this.FilterIfNeeded(path))
                return null;

            using (var unitOfWork = SynclibContainer.Get().Resolve<IArchiveUnitOfWork>("archive",
                    new ParameterOverrides
                    {
                        { "databaseInfo", this.DbInfo },
                        { "nmsa", this.Replica.WorkspaceName }
                    }))
            {
                var @event = unitOfWork.Events.Create(path, info);
                // Commit and notification happen only when the repository produced an event; a
                // null result leaves nothing committed.
                if (@event != null)
                {
                    unitOfWork.Complete();
                    EventChanged.InvokeEventsUpdated(this.Replica, new List<Database.Event> { @event });
                }

                return @event;
            }
        }

        public void ResetEvents()
        {
            using (var unitOfWork = SynclibContainer.Get().Resolve<IArchiveUnitOfWork>("archive",
                    new ParameterOverrides
                    {
                        { "databaseInfo", this.DbInfo },
                        { "nmsa", this.Replica.WorkspaceName }
                    }))
            {
                // Not gated by any flag and sends no notification, so listeners are not told about
                // the reset.
                unitOfWork.Events.Reset();
                unitOfWork.Complete();
            }
        }

        public void UpdateEvents(List<Database.Event> pEvents)
        {
            using (var unitOfWork = SynclibContainer.Get().Resolve<IArchiveUnitOfWork>("archive",
                    new ParameterOverrides
                    {
                        { "databaseInfo", this.DbInfo },
                        { "nmsa", this.Replica.WorkspaceName }
                    }))
            {
                // Listeners get the list returned by UpdateRange rather than the caller's input
                // list.
                var events = unitOfWork.Events.UpdateRange(pEvents);
                unitOfWork.Complete();
                // report
                EventChanged.InvokeEventsUpdated(this.Replica, events);
            }
        }

        public void DeleteEventByPath(string path)
        {
            if (!CanDeleteEvents) return;
            using (var unitOfWork = SynclibContainer.Get().Resolve<IArchiveUnitOfWork>("archive",
                    new ParameterOverrides
                    {
                        { "databaseInfo", this.DbInfo },
                        { "nmsa", this.Replica.WorkspaceName }
                    }))
            {
                // The returned event is reported wrapped in a one-element list, whatever the
                // repository returned for the path.
                var @event = unitOfWork.Events.DeleteByPath(path);
                unitOfWork.Complete();
                // report
                EventChanged.InvokeEventsDeleted(this.Replica, new List<Database.Event> { @event });
            }
        }

        public void DeleteEventByStatus(SyncStatus status)
        {
            if (!CanDeleteEvents) return;
            using (var unitOfWork = SynclibContainer.Get().Resolve<IArchiveUnitOfWork>("archive",
                    new ParameterOverrides
                    {
                        { "databaseInfo", this.DbInfo },
                        { "nmsa", this.Replica.WorkspaceName }
                    }))
            {
                // Every event the repository removed for this status is reported in one
                // notification.
                var deletedEvents = unitOfWork.Events.DeleteByStatus(status);
                unitOfWork.Complete();
                // report
                EventChanged.InvokeEventsDeleted(this.Replica, deletedEvents);
            }
        }

        public void SetEventStatus(string path, SyncStatus status)
        {
            using (var unitOfWork = SynclibContainer.Get().Resolve<IArchiveUnitOfWork>("archive",
                    new ParameterOverrides
                    {
                        { "databaseInfo", this.DbInfo },
                        { "nmsa", this.Replica.WorkspaceName }
                    }))
            {
                var @event = unitOfWork.Events.SetEventStatus(path, status);
                // Returning inside the using disposes the unit of work without Complete, so
                // nothing is committed and no one is notified.
                if (@event == null)
                    return;
                unitOfWork.Complete();
                // report
                EventChanged.InvokeEventsUpdated(this.Replica, new List<Database.Event> { @event });
            }
        }

        public void SetEventStatusForAll(SyncStatus status)
        {
            using (var unitOfWork = SynclibContainer.Get().Resolve<IArchiveUnitOfWork>("archive",
                    new ParameterOverrides
                    {
                        { "databaseInfo", this.DbInfo },
                        { "nmsa", this.Replica.WorkspaceName }
                    }))
            {
                // Not gated by any flag; all changed events are reported in a single notification.
                var events = unitOfWork.Events.SetEventStatusForAll(status);
                unitOfWork.Complete();
                // report - multiple events
                EventChanged.InvokeEventsUpdated(this.Replica, events);
            }
        }

        /// <summary>
        /// Clear any Events for the Filesystem Event and any child Nodes to the specified path
        /// </summary>
        /// <param name="path"></param>
        public void ClearEvent(string path)
        {
            if (!CanDeleteEvents) return;
            using (var unitOfWork = SynclibContainer.Get().Resolve<IArchiveUnitOfWork>("archive",
                    new ParameterOverrides
                    {
                        { "databaseInfo", this.DbInfo },
                        { "nmsa", this.Replica.WorkspaceName }
                    }))
            {
                // The replica root path is passed so the repository can resolve the path on disk;
                // only the single returned event is reported as deleted.
                var @event = unitOfWork.Events.ClearEvent(path, this.Replica.Root.Path);
                unitOfWork.Complete();
                // report
                EventChanged.InvokeEventsDeleted(this.Replica, new List<Database.Event> { @event });
            }
        }

        /// <summary>
        /// Count the number of Events
        /// </summary>
        /// <returns>Number of Events</returns>
        public int EventCount(Expression<Func<Database.Event, bool>> predicate)
        {
            using (var unitOfWork = SynclibContainer.Get().Resolve<IArchiveUnitOfWork>("archive",
                    new ParameterOverrides
                    {
                        { "databaseInfo", this.DbInfo },
                        { "nmsa", this.Replica.WorkspaceName }
                    }))
            {
                // Taking an expression rather than a delegate lets the repository pass the
                // predicate on to its query instead of filtering in memory.
                return unitOfWork.Events.Count(predicate);
            }
        }

        /// <summary>
        /// Get events by status and direction
        /// </summary>
        /// <param name="info">Event info holding status and direction</param>
        public List<Database.Event> GetEventByStatusAndDirection(IEventInfo info)
        {
            using (var unitOfWork = SynclibContainer.Get().Resolve<IArchiveUnitOfWork>("archive",
                    new ParameterOverrides
                    {
                        { "databaseInfo", this.DbInfo },
                        { "nmsa", this.Replica.WorkspaceName }
                    }))
            {
                // Read-only, so the unit of work is disposed without Complete.
                return unitOfWork.Events.GetByStatusAndDirection(info);
            }
        }

        public List<Database.Event> GetEventByStatusAndDirectionWithPrio(IEventInfo info)
        {
            using (var unitOfWork = SynclibContainer.Get().Resolve<IArchiveUnitOfWork>("archive",
                    new ParameterOverrides
                    {
                        { "databaseInfo", this.DbInfo },
                        { "nmsa", this.Replica.WorkspaceName }
                    }))
            {
                // Same selection as GetEventByStatusAndDirection, with the ordering or choice by
                // priority left to the repository.
                return unitOfWork.Events.GetByStatusAndDirectionWithPrio(info);
            }
        }

        /// <summary>
        /// Create an Event if the Parent Event exists and the file is not ignored
        /// </summary>
        /// <param name="filePath">Path to Create Event for</param>
        public void CreateEventIfParentExists(string filePath)
        {
            // Both the save flag and the path filter are checked before any database connection is
            // opened.
            if (!CanSaveEvents)
                return;
            if (this.FilterIfNeeded(filePath))
                return;

            using (var unitOfWork = SynclibContainer.Get().Resolve<IArchiveUnitOfWork>("archive",
                    new ParameterOverrides
                    {
                        { "databaseInfo", this.DbInfo },
                        { "nmsa", this.Replica.WorkspaceName }
                    }))
            {
                // The repository decides whether a parent event exists; a null result means
                // nothing is committed or reported.
                var @event = unitOfWork.Events.CreateIfParentExists(filePath);
                if (@event != null)
                {
                    unitOfWork.Complete();
                    // report
                    EventChanged.InvokeEventsUpdated(this.Replica, new List<Database.Event> { @event });
                }
            }
        }

        /// <summary>
        /// Clear all Events from the Events Table
        /// </summary>
        public void ClearEvents()
        {
            if (!CanDeleteEvents) return;
            using (var unitOfWork = SynclibContainer.Get().Resolve<IArchiveUnitOfWork>("archive",
                    new ParameterOverrides
                    {
                        { "databaseInfo", this.DbInfo },
                        { "nmsa", this.Replica.WorkspaceName }
                    }))
            {
                // Every cleared event is reported as deleted so listeners can drop all of them at
                // once.
                var events = unitOfWork.Events.ClearEvents();
                unitOfWork.Complete();
                // report - all events deleted
                EventChanged.InvokeEventsDeleted(this.Replica, events);
            }
        }

        /// <summary>
        /// Check if FullSync is required.
        /// </summary>
        /// <returns>true if FullSync is required</returns>
        public Tuple<bool, string> FullSyncRequired()
        {
            using (var unitOfWork = SynclibContainer.Get().Resolve<IArchiveUnitOfWork>("archive",
                    new ParameterOverrides
                    {
                        { "databaseInfo", this.DbInfo },
                        { "nmsa", this.Replica.WorkspaceName }
                    }))
            {
                // DateTime.MinValue marks "no known previous sync"; it stays that way when the
                // setting is missing or cannot be parsed.
                DateTime lastSyncDstamp = DateTime.MinValue;
                Setting lastSyncDstampSetting = unitOfWork.Settings.GetByName("LastSyncDstamp");

                if (lastSyncDstampSetting != null)
                {
                    try
                    {
                        // DateTime.Parse uses the current culture; a parse failure is logged and
                        // leaves the sentinel, which forces a full sync below.
                        lastSyncDstamp = DateTime.Parse(lastSyncDstampSetting.Value);
                    }
                    catch (Exception e)
                    {
                        SyncLog.Error("Failed to parese LastSyncDstamp to DateTime", e);
                    }
                }

                if (lastSyncDstamp == DateTime.MinValue)
                    return new Tuple<bool, string>(true, "No known previous sync interval, happens on initial sync");

                // A stamp in the future skips the age check, since the subtraction would be
                // negative.
                if (DateTime.Now >= lastSyncDstamp)
                {
                    // Days counts whole days, e.g. 30 days 5 hours gives 30 and requires a full
                    // sync, while 29 days 23 hours gives 29 and falls through.
                    int days = (DateTime.Now - lastSyncDstamp).Days;
                    if (days >= 30)
                        return new Tuple<bool, string>(true, string.Format("FullSync required, it's been more than {0} days", days));
                }

                // A recent, valid stamp leaves the decision to the event repository for this
                // workspace, location and accounts.
                return unitOfWork.Events.FullSyncRequired(this.Replica.WorkspaceName, this.Replica.LocationId.ToString(), this.Replica.GetAccounts());
            }
        }

        public Tuple<bool, string> SyncRequest()
        {
            return this.FileSystemActions.SyncRequest(this.Replica.WorkspaceName);
        }

        /// <summary>
        /// Delete a Node with the Specified Path and NodeType
        /// </summary>
        /// <param name="pRelativePath">Path to delete</param>
        /// <param name="pNodeType">Type of Node</param>
        public void Delete(string pRelativePath, NodeType pNodeType)
        {
            // Disk first, then database; because DeleteNode checks CanDeleteNodes, the file can be
            // removed from disk while its row remains.
            this.FileSystemActions.Delete(pRelativePath, pNodeType);
            this.DeleteNode(pRelativePath, pNodeType);
        }

        public void AddFile(IFileNode pNode, IReplica pRemoteReplica, IVirusScanningTask pVirusScan, Action LoadCompleted = null)
        {
            // A node already in this workspace with the same hash and size is looked up first and
            // handed to the filesystem layer together with the file.
            var shortcutCandidate = this.GetShortcutCandidate(pNode);

            this.FileSystemActions.AddFile(pNode, pRemoteReplica, pVirusScan, LoadCompleted, shortcutCandidate);

            // A node with no parent path hangs off the replica root; otherwise the parent comes
            // from the database, not from disk.
            var node = string.IsNullOrEmpty(pNode.ParentPath)
                ? Replica.Root
                : GetNode(pNode.ParentPath);
            // The database row is written only after the disk write call returns, so a failing
            // disk write leaves the row unchanged.
            this.UpdateNode(node, pNode);
        }

        public void UpdateFile(IFileNode pNode, IReplica pRemoteReplica, IVirusScanningTask pVirusScan, Action LoadCompleted = null)
        {
            // Same shortcut lookup as AddFile, done before the disk update so the existing copy
            // can be offered to it.
            var shortcutCandidate = this.GetShortcutCandidate(pNode);

            this.FileSystemActions.UpdateFile(pNode, pRemoteReplica, pVirusScan, LoadCompleted, shortcutCandidate);
            var node = string.IsNullOrEmpty(pNode.ParentPath)
                ? Replica.Root
                : GetNode(pNode.ParentPath);
            this.UpdateNode(node, pNode);
        }

        public void UpdateFileRsync(IFileNode pNode, IReplica pRemoteReplica, Action LoadCompleted = null)
        {
            // A DummyVirusScanningTask is passed and no shortcut candidate is looked up on this
            // path.
            this.FileSystemActions.UpdateFileRsync(pNode, pRemoteReplica, new DummyVirusScanningTask(), LoadCompleted);
            // The single-argument UpdateNode also calls FileSystemActions.UpdateNode before
            // updating the database row.
            this.UpdateNode(pNode);
        }
        public void UpdateFileRsync(IFileNode pNode, IReplica pRemoteReplica, NmdFileDelta delta, Action LoadCompleted = null)
        {
            // Same flow as the overload above, with the delta handed to the filesystem layer.
            this.FileSystemActions.UpdateFileRsync(pNode, pRemoteReplica, new DummyVirusScanningTask(), delta, LoadCompleted);
            this.UpdateNode(pNode);
        }

        public void AddDirectory(IDirectoryNode pNode)
        {
            this.FileSystemActions.AddDirectory(pNode);

            // Parent resolution matches AddFile: root for an empty parent path, otherwise the
            // database node.
            var node = string.IsNullOrEmpty(pNode.ParentPath)
                ? Replica.Root
                : GetNode(pNode.ParentPath);
            this.UpdateNode(node, pNode);
        }

        public List<IFileNode> GetFiles(string pRelativePath)
        {
            // Reads from disk, unlike GetFileNode, which reads the database.
            return this.FileSystemActions.GetFiles(pRelativePath);
        }

        public List<IDirectoryNode> GetDirectories(string pRelativePath)
        {
            return this.FileSystemActions.GetDirectories(pRelativePath);
        }

        public IFileNode GetFileNode(string pRelativePath)
        {
            // The as-cast yields null both when no row exists and when the path names a directory.
            return this.GetNode(pRelativePath) as IFileNode;
        }

        public IDirectoryNode GetDirectoryNode(string pRelativePath)
        {
            return this.GetNode(pRelativePath) as IDirectoryNode;
        }

        public void UpdateNode(INodeInfo pNode)
        {
            // The node is written to disk first; the database update below then finds the parent
            // and records the node.
            this.FileSystemActions.UpdateNode(pNode);
            var node = string.IsNullOrEmpty(pNode.ParentPath)
                ? Replica.Root
                : GetNode(pNode.ParentPath);
            this.UpdateNode(node, pNode);
        }

        public byte[] GetFile(IFileNode pNode, long pStartByte, long pEndByte)
        {
            // Reads the byte range straight from the filesystem layer; the archive database is not
            // consulted.
            return this.FileSystemActions.GetFile(pNode, pStartByte, pEndByte);
        }

        private IFileNode GetShortcutCandidate(IFileNode pFileNode)
        {
            // A hash is the lookup key for a shortcut, so a node without one never gets a
            // candidate.
            if (string.IsNullOrWhiteSpace(pFileNode.Hash))
                return null;

            using (var unitOfWork = SynclibContainer.Get().Resolve<IArchiveUnitOfWork>("archive",
                    new ParameterOverrides
                    {
                        { "databaseInfo", this.DbInfo },
                        { "nmsa", this.Replica.WorkspaceName }
                    }))
            {
                // Match requires the same hash and size within this workspace.
                var node = unitOfWork.Nodes.GetByHashAndSize(pFileNode.Hash, pFileNode.Size, this.Replica.WorkspaceName);
                if (node == null)
                    return null;

                return new ArchiveFileNode(new ArchiveRootNode(this.Replica.Root.Path), node);
            }
        }
    }
}
