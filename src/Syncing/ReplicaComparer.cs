/*
 * Builds the list of sync events between a local and a remote replica and puts them in processing
 * order. GetSyncEvents always collects the pending new events from both replicas (path sync). It
 * expands directory events to their children and merges everything by normalized path into compare
 * events, marking clashes as conflicts. For a full sync it also indexes both archives, walks the
 * directory tree from the local root to find nodes that differ, and keeps only the events whose
 * paths path sync did not already cover. Remote path-sync events and the extra full-sync events
 * are written to the local database, and sync timestamps are copied between the replicas. Callers
 * can then split out conflicts with HandleConflicts and order the rest with SortEvents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using SyncLib.Database;
using SyncLib.Node;
using SyncLib.Replica;
using SyncLib.Utilities;
using Event = SyncLib.Database.Event;
using EventConflict = SyncLib.Syncing.EventConflict;
using EventType = SyncLib.EventType;

namespace SyncLib.Syncing
{
    /// <summary>
    /// Keeps only the two replica references and the optional log between calls, so every call
    /// reads both replicas afresh.
    /// </summary>
    public class ReplicaComparer
    {
        /// <summary>
        /// Class-wide logger: found conflicts and sort failures are written here, not to SyncLog.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(ReplicaComparer));
        /// <summary>
        /// Optional progress log. Every use goes through ?., so leaving it null just skips those
        /// messages.
        /// </summary>
        public ILog SyncLog { get; set; }

        /// <summary>
        /// The local replica supplies the tree root, the path filter, the archive where compare
        /// events are created and the database that receives saved events.
        /// </summary>
        private ILocalReplica _localReplica;
        private IRemoteReplica _remoteReplica;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="local">Local replica</param>
        /// <param name="remote">remote replica</param>
        public ReplicaComparer(ILocalReplica local, IRemoteReplica remote)
        {
            // Stored as given with no null check, so a null replica fails only when a method first
            // uses it.
            _localReplica = local;
            _remoteReplica = remote;
        }

        #region GetSyncEvents

        /// <summary>
        /// Get the events from the sync progress, first the sync events for path based sync (high priority path sync) file and then create the node based sync events (full sync)
        /// </summary>
        /// <returns>List with low priority events</returns>
        public async Task<List<ICompareEvent>> GetSyncEvents(SyncType pSyncType)
        {
            // start high priority path sync
            var lstEvents = await Task.Run(() => GetSyncEventsFromPathSync());

            // Path-sync events are always returned; only a full sync adds the tree walk on top.
            if (pSyncType == SyncType.FullSync)
            {
                var lstFullSyncEvents = await Task.Run(() => GetSyncEventsFromFullSync());
                // Drops any full-sync event whose normalized path matches a path-sync event, so
                // path sync wins for that path. Every pair is compared, so the cost grows with the
                // product of the two list sizes.
                List<ICompareEvent> lstNewEvents = lstFullSyncEvents.Where(fullEvent =>
                        !lstEvents.Any(pathEvent => PathHelper.NormalizeRelativePath(fullEvent.Event.Path).Equals(PathHelper.NormalizeRelativePath(pathEvent.Event.Path)))).ToList();

                // Only the surviving full-sync events are saved here. Remote path-sync events were
                // already saved during path sync, and local path-sync events are not written by
                // this class.
                SaveFullSyncEvents(lstNewEvents);
                // Appended after the path-sync events, so the returned list holds those first.
                lstEvents.AddRange(lstNewEvents);
            }

            return lstEvents;
        }

        /// <summary>
        /// Get the sync events from the full sync, gather all events from the root node and return the events
        /// </summary>
        /// <returns>List with low priority events</returns>
        private List<ICompareEvent> GetSyncEventsFromFullSync()
        {
            SyncLog?.Info($"Gathering full sync events");

            // Both archives are indexed and waited for before GetEventsFromRootNode starts the
            // walk.
            UpdateLocalAndRemoteArchives();

            return GetEventsFromRootNode();
        }

        /// <summary>
        /// Update the local and remote archives with missing events (that are added when starting the app)
        /// </summary>
        private void UpdateLocalAndRemoteArchives()
        {
            SyncLog?.Info("Update local and remote archives and applying changes");
            // The two indexing runs go in parallel. Wait blocks this thread until each one ends
            // and rethrows any failure wrapped in an AggregateException.
            Task localIndexTask = Task.Run(() => _localReplica.IndexFullArchive());

            Task remoteIndexTask = Task.Run(() => _remoteReplica.IndexFullArchive());

            localIndexTask.Wait();
            remoteIndexTask.Wait();
        }

        /// <summary>
        /// Get all the events recursive from the root node and add them to the list
        /// </summary>
        /// <returns>List with all the events</returns>
        private List<ICompareEvent> GetEventsFromRootNode()
        {
            // create root nodes stack
            Stack<INodeInfo> nodesToHandle = CreateRootNodeStack();

            // For each node, events are appended in the order conflicts, local changes, remote
            // changes.
            List<ICompareEvent> eventList = new List<ICompareEvent>();

            // go through all the nodes events and get the events
            while (nodesToHandle.Count > 0)
            {
                // The stack makes the walk depth-first. Directories pushed last while handling a
                // node are popped next, so remote-change directories are visited before
                // local-change and conflict ones.
                INodeInfo workingNode = nodesToHandle.Pop();

                // Only directories that end up in the change or conflict lists are pushed, so the
                // walk descends only into those.
                var nodesTuple = GetLocalRemoteAndConflictsFromParentNode(workingNode);

                // detect conflicts and add them to events list
                List<ICompareEvent> eventConflicts = DetectConflicts(nodesTuple, nodesToHandle);

                // DetectConflicts must run first. It removes each matched conflict pair from the
                // same lists these calls read, so a conflict path does not also get a plain change
                // event.
                List<ICompareEvent> localEvents = GetEventsFromNodes(nodesTuple.Item1, nodesToHandle, SyncPathType.LocalChange);
                List<ICompareEvent> remoteEvents = GetEventsFromNodes(nodesTuple.Item2, nodesToHandle, SyncPathType.RemoteChange);

                eventList.AddRange(eventConflicts);
                eventList.AddRange(localEvents);
                eventList.AddRange(remoteEvents);
            }

            return eventList;
        }

        private Stack<INodeInfo> CreateRootNodeStack()
        {
            Stack<INodeInfo> nodesToHandle = new Stack<INodeInfo>();
            // The walk starts from the local root alone; each node's RelativePath is then used to
            // list children on both replicas.
            nodesToHandle.Push(_localReplica.Root);
            return nodesToHandle;
        }

        /// <summary>
        /// Get all the chilidren of a parent node with the path of the parent node
        /// </summary>
        /// <param name="workingNode">Parent Node</param>
        /// <returns>List of the children</returns>
        private Tuple<List<INodeInfo>, List<INodeInfo>, List<INodeInfo>> GetLocalRemoteAndConflictsFromParentNode(INodeInfo workingNode)
        {
            SyncLog?.Info($"Get local, remote nodes and conflicts from parent node: {workingNode.RelativePath}");

            var localNodes = _localReplica.GetNodes(workingNode.RelativePath);
            // Remote children pass through the local path filter, so paths it excludes never show
            // up as remote changes; local children are not filtered here.
            var remoteNodes = _localReplica.PathFilter.Filter(_remoteReplica.GetNodes(workingNode.RelativePath));

            // A node counts as a change on one side when RelativePathCompare.Compare matches it
            // with no node on the other side. Nodes that match drop out of both lists.
            List<INodeInfo> localChanges = localNodes.Where(lNode => !remoteNodes.Any(rNode => RelativePathCompare.Compare(lNode.RelativePath, rNode.RelativePath))).ToList();
            List<INodeInfo> remoteChanges = remoteNodes.Where(rNode => !localNodes.Any(lNode => RelativePathCompare.Compare(rNode.RelativePath, lNode.RelativePath))).ToList();

            // Conflicts are local changes whose RelativePath equals a remote change's path by ==.
            // They also stay in localChanges until DetectConflicts removes them.
            List<INodeInfo> conflicts = localChanges.Where(n => remoteChanges.Any(n2 => n.RelativePath == n2.RelativePath)).ToList();

            // Callers read the parts by position: Item1 local changes, Item2 remote changes, Item3
            // conflicts.
            return new Tuple<List<INodeInfo>, List<INodeInfo>, List<INodeInfo>>(localChanges, remoteChanges, conflicts);
        }

        /// <summary>
        /// Detects the conflicts between two lists. Compares the index of the local list and the remote list if they are equal it will check whether they are conflicts or not.
        /// </summary>
        /// <param name="localRemoteAndConflictNodes">A tuple containing the remaining local nodes, the remaining remote nodes and the conflicted nodes</param>
        /// <param name="nodesToHandle">The list of nodes to handle(adds nodes if they are added in after)</param>
        /// <returns>List with conflicts</returns>
        private List<ICompareEvent> DetectConflicts(Tuple<List<INodeInfo>, List<INodeInfo>, List<INodeInfo>> localRemoteAndConflictNodes, Stack<INodeInfo> nodesToHandle)
        {
            // These are the same list objects the caller later passes to GetEventsFromNodes, so
            // the Remove calls below change what that method sees.
            List<INodeInfo> localNodes = localRemoteAndConflictNodes.Item1;
            List<INodeInfo> remoteNodes = localRemoteAndConflictNodes.Item2;
            List<INodeInfo> conflictNodes = localRemoteAndConflictNodes.Item3;

            List<ICompareEvent> conflictedEvents = new List<ICompareEvent>();

            foreach (var conflictNode in conflictNodes)
            {
                if (conflictNode.Type == NodeType.Directory)
                {
                    // A conflicting directory is pushed so the walk still visits its children,
                    // even when no conflict event is made for it.
                    nodesToHandle.Push(conflictNode);
                }

                // First takes the earliest node with the same path on each side. The conflict list
                // was built from nodes found in both lists.
                var conflictedNodes = GetFirstConflictingLocalAndRemoteNode(localNodes, remoteNodes, conflictNode);

                var localConflictNode = conflictedNodes.Item1;
                var remoteConflictNode = conflictedNodes.Item2;

                // Taking the pair out of the change lists means it is reported, at most, as a
                // conflict event.
                localNodes.Remove(localConflictNode);
                remoteNodes.Remove(remoteConflictNode);

                var conflictEvent = CreateConflictEventIfNeeded(localConflictNode, remoteConflictNode, conflictNode);

                if (conflictEvent != null)
                {
                    Log.Info($"Found conflict: {conflictNode.Path}");

                    conflictedEvents.Add(conflictEvent);
                }
            }

            return conflictedEvents;
        }

        private Tuple<INodeInfo, INodeInfo> GetFirstConflictingLocalAndRemoteNode(List<INodeInfo> localNodes, List<INodeInfo> remoteNodes, INodeInfo nodeInfo)
        {
            INodeInfo localConflictNode = localNodes.Where(n => n.RelativePath == nodeInfo.RelativePath).First();
            INodeInfo remoteConflictNode = remoteNodes.Where(n => n.RelativePath == nodeInfo.RelativePath).First();

            return new Tuple<INodeInfo, INodeInfo>(localConflictNode, remoteConflictNode);
        }

        /// <summary>
        /// Returns an event only when the two nodes are equal by their node class's Equals. When
        /// they differ, or CreateEvent gives null, it returns null and DetectConflicts adds
        /// nothing.
        /// </summary>
        private ICompareEvent CreateConflictEventIfNeeded(INodeInfo localConflictNode, INodeInfo remoteConflictNode, INodeInfo conflictNode)
        {
            bool changed = false;

            // The branch follows conflictNode's Type, which is the local node's, and both sides
            // are cast to that node class.
            if (conflictNode.Type == NodeType.Directory)
            {
                changed = !(localConflictNode as DirectoryNode).Equals((remoteConflictNode as DirectoryNode));
            }
            else
            {
                changed = !(localConflictNode as FileNode).Equals((remoteConflictNode as FileNode));
            }

            if (!changed)
            {
                // The object initializer runs after the constructor, so EventType is last set to
                // New; the event is marked LocalChange, TwoWay and not high priority.
                ClientEventInfo clientEvent = new ClientEventInfo(EventType.DataUpdated, conflictNode.Type)
                {
                    Path = conflictNode.RelativePath,
                    EventType = EventType.New,
                    SyncDirection = SyncDirection.TwoWay,
                    SyncType = SyncPathType.LocalChange,
                    HighPriority = false,
                };

                Event DbEvent = _localReplica.Archive.CreateEvent(conflictNode.RelativePath, clientEvent);
                if (DbEvent != null)
                {
                    // Wrapped with an EventConflict of New on both sides and the third argument
                    // set to true.
                    return new CompareEvent(DbEvent, new EventConflict(EventType.New, EventType.New), true);
                }
            }

            return null;
        }

        /// <summary>
        /// Get the events from the nodes in the list and add them to the eventlist
        /// </summary>
        /// <param name="nodes">List of nodes</param>
        /// <param name="nodesToHandle">stack to place the directory node on to handle first</param>
        private List<ICompareEvent> GetEventsFromNodes(List<INodeInfo> nodes, Stack<INodeInfo> nodesToHandle, SyncPathType pType)
        {
            // Every node gets a New, TwoWay, low-priority event with the given SyncPathType:
            // LocalChange for local-only nodes, RemoteChange for remote-only ones. A node whose
            // CreateEvent returns null gets no event, but a directory is still pushed for the
            // walk.
            List<ICompareEvent> eventList = new List<ICompareEvent>();
            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i].Type == NodeType.Directory)
                {
                    nodesToHandle.Push(nodes[i]);
                }

                ClientEventInfo clientEvent = new ClientEventInfo(EventType.DataUpdated, nodes[i].Type)
                {
                    Path = nodes[i].RelativePath,
                    EventType = EventType.New,
                    SyncDirection = SyncDirection.TwoWay,
                    SyncType = pType,
                    HighPriority = false,
                };
                Event DbEvent = _localReplica.Archive.CreateEvent(nodes[i].RelativePath, clientEvent);
                if (DbEvent != null)
                {
                    eventList.Add(new CompareEvent(DbEvent));
                }
            }
            return eventList;
        }

        /// <summary>
        /// First start the sync of paths (this will sync the paths that are edited last and are not yet synced for faster feedback to the user) then check the last full sync for new events and update the local archive
        /// </summary>
        /// <returns>List with high priority events</returns>
        private List<ICompareEvent> GetSyncEventsFromPathSync()
        {
            SyncLog?.Info("Looking for changes...");

            // Local and remote pending events are fetched in parallel, and WaitAll blocks until
            // both finish.
            Task<List<Event>> localChangesTask = Task.Run(() => GetNewLocalEvents());
            Task<List<Event>> remoteChangesTask = Task.Run(() => GetNewRemoteEvents());

            Task.WaitAll(localChangesTask, remoteChangesTask);

            List<Event> totalEvents = new List<Event>();
            // Local events are merged first, so a remote event with the same normalized path meets
            // an existing compare event in UpdateOrCreateCompareEvent.
            totalEvents.AddRange(localChangesTask.Result);
            totalEvents.AddRange(remoteChangesTask.Result);

            // Saved before the loop below, so the database gets each remote event with the sync
            // type it had when fetched, before the direction-based override.
            SaveRemoteNewEvents(remoteChangesTask.Result);

            List<ICompareEvent> lstComparedEvents = new List<ICompareEvent>();

            totalEvents.ForEach(objEvent =>
            {
                // Children are gathered before the parent's sync type is changed, so
                // GetDirectoryEvents chooses the replica by the type the event was fetched with.
                List<Event> lstChildEvents = getChildEvents(objEvent);

                // A one-way direction fixes the sync type. TwoWay events keep the type they were
                // fetched with.
                if (objEvent.GetSyncDirection() == SyncDirection.ClientToServer)
                {
                    objEvent.SetSyncType(SyncPathType.LocalChange);
                }
                else if (objEvent.GetSyncDirection() == SyncDirection.ServerToClient)
                {
                    objEvent.SetSyncType(SyncPathType.RemoteChange);
                }

                // The parent is merged before its children, so each child is matched by path
                // against the parent and against earlier children.
                UpdateOrCreateCompareEvent(objEvent, lstComparedEvents);

                lstChildEvents.ForEach(objChild =>
                {
                    // Children take the parent's final sync type and direction, replacing the type
                    // they were built with.
                    objChild.SetSyncType(objEvent.GetSyncType());
                    objChild.SetSyncDirection(objEvent.GetSyncDirection());
                    UpdateOrCreateCompareEvent(objChild, lstComparedEvents);
                });
            });

            return lstComparedEvents;
        }

        /// <summary>
        /// Add the events in the list to the local archive
        /// </summary>
        /// <param name="remoteEvents"></param>
        private void SaveRemoteNewEvents(List<Event> remoteEvents)
        {
            // Then copies the remote replica's SyncDstamp into the local
            // LastSyncDstampFromDatabase. If the remote timers or that stamp are null it stores
            // DateTime.MinValue, and it sets nothing when the local replica has no timers.
            AddEventsToLocalDb(remoteEvents);

            if (_localReplica.SyncTimers != null)
            {
                if (_remoteReplica.SyncTimers != null)
                {
                    _localReplica.SyncTimers.LastSyncDstampFromDatabase = _remoteReplica.SyncTimers.SyncDstamp ?? DateTime.MinValue;
                }
                else
                {
                    _localReplica.SyncTimers.LastSyncDstampFromDatabase = DateTime.MinValue;
                }
            }
        }

        /// <summary>
        /// Works like SaveRemoteNewEvents in the other direction: the local FullsyncDstamp goes
        /// into the remote LastFullSyncDstampFromDatabase, with DateTime.MinValue as fallback. The
        /// parameter holds the full-sync compare events, whose Event objects are saved.
        /// </summary>
        private void SaveFullSyncEvents(List<ICompareEvent> remoteEvents)
        {
            List<Event> fullSyncEvents = remoteEvents.Select(e => e.Event).ToList();

            AddEventsToLocalDb(fullSyncEvents);

            if (_remoteReplica.SyncTimers != null)
            {
                if (_localReplica.SyncTimers != null)
                {
                    _remoteReplica.SyncTimers.LastFullSyncDstampFromDatabase = _localReplica.SyncTimers.FullsyncDstamp ?? DateTime.MinValue;
                }
                else
                {
                    _remoteReplica.SyncTimers.LastFullSyncDstampFromDatabase = DateTime.MinValue;
                }
            }
        }

        private void AddEventsToLocalDb(List<Event> events)
        {
            List<IReplicaEvent> localReplicaEvents = events.Select(e =>
            {
                // Joins the local root path and the relative path with the platform separator,
                // then normalizes. On Windows, root C:\data and path docs\a.txt give
                // C:\data\docs\a.txt before normalizing.
                string absolutePath = PathHelper.NormalizeAbsolutePath(_localReplica.Root.Path + Path.DirectorySeparatorChar + e.Path);
                // The event type is converted with EventTypeConverter; the sync type and node type
                // are copied as they are.
                return (IReplicaEvent)new ReplicaEvent(e.Path, absolutePath, EventTypeConverter.Convert(e.GetEventType()), e.GetSyncType(), e.GetNodeType());
            }).ToList();

            var eventHelper = new EventHelper(_localReplica, _localReplica.DbInfo);
            // The flag is set before CreateEvents so it is already in place for this batch.
            eventHelper.NotifyEventChanges = false;
            eventHelper.CreateEvents(localReplicaEvents);
        }

        /// <summary>
        /// Gets the child events of a parent
        /// </summary>
        /// <param name="objParent">Parent node</param>
        /// <returns></returns>
        private List<Event> getChildEvents(Event objParent)
        {
            // Any event that is not a directory event gets an empty list.
            List<Event> lstEvents = new List<Event>();

            if (objParent.GetNodeType() == NodeType.Directory)
            {
                SyncLog?.Info($"Looking for changes in directory {objParent.Path}.");

                List<Event> lstDirectoryEvents = GetDirectoryEvents(objParent);
                // Removes any entry for the directory's own path, so the parent is not listed as
                // its own child.
                lstDirectoryEvents.RemoveAll(e => e.Path == objParent.Path);

                lstEvents.AddRange(lstDirectoryEvents);
            }
            return lstEvents;
        }

        /// <summary>
        /// Update the event in the list, if the event don't exist create it.
        /// </summary>
        /// <param name="pEvent">Event to create or update</param>
        /// <param name="pCompareEvents">Compared event list</param>
        private void UpdateOrCreateCompareEvent(Event pEvent, List<ICompareEvent> pCompareEvents)
        {
            // The first compare event with the same normalized path is matched. Example: a local
            // TwoWay LocalChange for a/b.txt is added first and forced. A remote TwoWay
            // RemoteChange for the same path then differs in SyncType, neither is ClientToServer,
            // and SetConflict(local, remote) is called.
            ICompareEvent objCompareEvent = pCompareEvents.FirstOrDefault(e => PathHelper.NormalizeRelativePath(e.Event.Path).Equals(PathHelper.NormalizeRelativePath(pEvent.Path)));
            if (objCompareEvent != null)
            {
                // Nothing changes when the event already at this path has the same SyncType
                // string, so repeats are dropped.
                if (objCompareEvent.Event.SyncType != pEvent.SyncType)
                {
                    // An existing ClientToServer entry yields to any other direction: its type and
                    // direction are replaced and it is forced. Two ClientToServer events with
                    // different types become a conflict.
                    if (objCompareEvent.Event.GetSyncDirection() == SyncDirection.ClientToServer)
                    {
                        if (pEvent.GetSyncDirection() != SyncDirection.ClientToServer)
                        {
                            objCompareEvent.Event.SetSyncType(pEvent.GetSyncType());
                            objCompareEvent.Event.SetSyncDirection(pEvent.GetSyncDirection());
                            objCompareEvent.Force = true;
                        }
                        else
                        {
                            // SetConflict gets the existing event first when it is a LocalChange,
                            // otherwise the incoming event first.
                            if(objCompareEvent.Event.GetSyncType() == SyncPathType.LocalChange)
                            {
                                objCompareEvent.SetConflict(objCompareEvent.Event, pEvent);
                            }
                            else
                            {
                                objCompareEvent.SetConflict(pEvent, objCompareEvent.Event);
                            }
                        }
                    }
                    else if (pEvent.GetSyncDirection() != SyncDirection.ClientToServer)
                    {
                        if (objCompareEvent.Event.GetSyncType() == SyncPathType.LocalChange)
                        {
                            objCompareEvent.SetConflict(objCompareEvent.Event, pEvent);
                        }
                        else
                        {
                            objCompareEvent.SetConflict(pEvent, objCompareEvent.Event);
                        }
                    }
                }
            }
            else
            {
                ICompareEvent objNewCompareEvent = new CompareEvent(pEvent);
                // New entries are forced unless they are ClientToServer, so both TwoWay and
                // ServerToClient events are forced.
                if (pEvent.GetSyncDirection() != SyncDirection.ClientToServer)
                {
                    objNewCompareEvent.Force = true;
                }
                pCompareEvents.Add(objNewCompareEvent);
            }
        }

        /// <summary>
        /// This will get the events in a directory
        /// </summary>
        /// <param name="pEvent">Directory event</param>
        /// <returns></returns>
        private List<Event> GetDirectoryEvents(Event pEvent)
        {
            List<Event> events = new List<Event>();

            if (pEvent.GetEventType() == EventType.Deleted)
            {
                // A deleted directory's children are listed from the replica that still holds
                // them: the remote one for a local deletion, the local one otherwise.
                var nodes = pEvent.GetSyncType() == SyncPathType.LocalChange ? _remoteReplica.GetNodes(pEvent.Path) : _localReplica.GetNodes(pEvent.Path);

                foreach (var node in nodes)
                {
                    // Each child event copies the parent's event type and sync type. Its direction
                    // is set later by GetSyncEventsFromPathSync.
                    ReplicaEventInfo replicaEvent = new ReplicaEventInfo(pEvent.GetEventType(), node.Type, node.RelativePath)
                    {
                        SyncType = pEvent.GetSyncType(),
                    };

                    Event objEvent = new Event(replicaEvent);
                    // A path already in the list is not added twice.
                    if (events.Where(e => e.Path == objEvent.Path).Any() == false)
                    {
                        events.Add(objEvent);
                    }

                    if (node.Type == NodeType.Directory)
                    {
                        // Recursion collects the whole subtree; results whose paths are already
                        // present are dropped before appending.
                        List<Event> deletedChildEvents = GetDirectoryEvents(objEvent);
                        deletedChildEvents.RemoveAll(e => events.Where(e2 => e2.Path == e.Path).Any());

                        events.AddRange(deletedChildEvents);
                    }
                }
            }
            else if (pEvent.GetEventType() == EventType.New)
            {
                // A new directory's children are listed from the replica where it was created:
                // local for LocalChange, remote otherwise.
                var nodes = pEvent.GetSyncType() == SyncPathType.LocalChange ? _localReplica.GetNodes(pEvent.Path) : _remoteReplica.GetNodes(pEvent.Path);

                foreach (var node in nodes)
                {
                    ReplicaEventInfo replicaEvent = new ReplicaEventInfo(pEvent.GetEventType(), node.Type, node.RelativePath)
                    {
                        SyncType = pEvent.GetSyncType(),
                    };

                    Event objEvent = new Event(replicaEvent);
                    if (events.Where(e => e.Path == objEvent.Path).Any() == false)
                    {
                        events.Add(objEvent);
                    }

                    if (node.Type == NodeType.Directory)
                    {
                        List<Event> createdChildEvents = GetDirectoryEvents(objEvent);
                        createdChildEvents.RemoveAll(e => events.Where(e2 => e2.Path == e.Path).Any());

                        events.AddRange(createdChildEvents);
                    }
                }
            }

            // The whole result, including events from recursion, goes through the local path
            // filter. Event types other than New and Deleted give an empty list.
            return _localReplica.PathFilter.Filter(events);
        }

        /// <summary>
        /// Get the new events from the remote server that are not synced yet
        /// </summary>
        /// <returns>Events that are new</returns>
        private List<Event> GetNewRemoteEvents()
        {
            // Paths are normalized before the defaults are filled in and before filtering, so
            // later path comparisons see the normalized form.
            List<Event> changes = _remoteReplica.GetNewEvents();

            changes.ForEach(change =>
            {
                //added to check if there are paths that are not normalized
                change.Path = PathHelper.NormalizeRelativePath(change.Path);
            });

            changes.ForEach((change) =>
            {
                // Defaults fill only empty fields (RemoteChange, an empty Parent, WaitingForSync
                // and TwoWay); values already present are kept.
                if (string.IsNullOrEmpty(change.SyncType))
                {
                    change.SetSyncType(SyncPathType.RemoteChange);
                }
                if (change.Parent == null)
                {
                    change.Parent = "";
                }
                if (string.IsNullOrEmpty(change.SyncStatus))
                {
                    change.SetSyncStatus(SyncStatus.WaitingForSync);
                }
                if (string.IsNullOrEmpty(change.SyncDirection))
                {
                    change.SetSyncDirection(SyncDirection.TwoWay);
                }
            });
            // Remote events pass the local path filter, while GetNewLocalEvents returns local
            // events unfiltered.
            return _localReplica.PathFilter.Filter(changes);
        }

        /// <summary>
        /// Get the new events from the local server that are not synced yet
        /// </summary>
        /// <returns>Events that are new</returns>
        private List<Event> GetNewLocalEvents()
        {
            // Same normalization and defaults as GetNewRemoteEvents, except that the default sync
            // type is LocalChange.
            List<Event> changes = _localReplica.GetNewEvents();

            changes.ForEach(change =>
            {
                change.Path = PathHelper.NormalizeRelativePath(change.Path);
            });

            changes.ForEach((change) =>
            {
                if(string.IsNullOrEmpty(change.SyncType))
                {
                    change.SetSyncType(SyncPathType.LocalChange);
                }
                if (change.Parent == null)
                {
                    change.Parent = "";
                }
                if (string.IsNullOrEmpty(change.SyncStatus))
                {
                    change.SetSyncStatus(SyncStatus.WaitingForSync);
                }
                if (string.IsNullOrEmpty(change.SyncDirection))
                {
                    change.SetSyncDirection(SyncDirection.TwoWay);
                }
            });

            return changes;
        }

        /// <summary>
        /// Handle all the conflicts in a list and remove them from the list and place them together
        /// </summary>
        /// <param name="events">List with all events</param>
        /// <returns>List with conflicts and not conflicts</returns>
        public List<ICompareEvent> HandleConflicts(List<ICompareEvent> pEvents, bool pAutoSolve)
        {
            // Conflicts are moved out of the caller's pEvents list and into the returned list.
            List<ICompareEvent> lstToSync = pEvents.Where(e => e.IsConflict).ToList();
            if (lstToSync.Count > 0)
            {
                SyncLog?.Info($"Detected {lstToSync.Count} conflicts.");
                pEvents.RemoveAll(e => e.IsConflict);
                // The properties-update pass runs whenever conflicts exist. The full auto-solve
                // pass runs only with pAutoSolve and while some remain. The count is read again
                // after each call, so whatever those calls leave in lstToSync is what gets
                // reported and returned.
                ConflictHandler.AutoSolvePropertiesUpdatedConflicts(pEvents, lstToSync);
                if (pAutoSolve && lstToSync.Count > 0)
                {
                    SyncLog?.Info($"Attempting to automatically resolve conflicts..");
                    ConflictHandler.AutosolveAllConflicts(pEvents, lstToSync);
                    if (lstToSync.Count > 0)
                    {
                        SyncLog?.Info($"{lstToSync.Count} conflicts could not be automatically resolved.");
                    }
                    else
                    {
                        SyncLog?.Info($"All conflicts were resolved automatically.");
                    }
                    // Every branch returns the same list, which is empty when no conflicts were
                    // found.
                    return lstToSync;
                }
                else
                {
                    return lstToSync;
                }
            }
            else
            {
                return lstToSync;
            }
        }

        /// <summary>
        /// Sort the events based on the tree structe from deepest child to top parent
        /// </summary>
        /// <param name="pEvents">event list</param>
        /// <returns></returns>
        public List<ICompareEvent> SortEvents(List<ICompareEvent> pEvents)
        {
            SyncLog?.Info($"Sorting events...");
            try
            {
                // Sorts in place and returns the same list instance.
                pEvents.Sort(SortEventsByType);
                return pEvents;
            }
            catch(ArgumentException ex)
            {
                // Only an ArgumentException whose message mentions IComparer.Compare() logs the
                // paths; every ArgumentException is rethrown.
                if(ex.Message.Contains("IComparer.Compare()"))
                {
                    // Joins the paths pairwise: for paths a and b, Aggregate gives " a] , [b]".
                    string message = pEvents.Select(e => e.Event.Path).ToList().Aggregate((s1, s2) => $" {s1}] , [{s2}]");

                    Log.Warn($"sorting failed and the the following events could not be sorted:{Environment.NewLine} {message}");
                }

                throw;
            }
        }

        /// <summary>
        /// Sort the two events on directory structure and operation type
        /// </summary>
        /// <param name="eventFirst">First event</param>
        /// <param name="eventSecond">Second event</param>
        /// <returns></returns>
        private int SortEventsByType(ICompareEvent eventFirst, ICompareEvent eventSecond)
        {
            // Null events sort after everything, and high-priority events sort before low-priority
            // ones.
            if (eventFirst == null) return 1;
            if (eventSecond == null || (eventFirst.Event.IsHighPriority && !eventSecond.Event.IsHighPriority))
                return -1;
            if (eventSecond.Event.IsHighPriority && !eventFirst.Event.IsHighPriority)
                return 1;

            int firstLen = eventFirst.Event.Path.Length;
            int sndLen = eventSecond.Event.Path.Length;

            var firstAction = eventFirst.Event.GetEventType();
            var firstType = eventFirst.Event.GetNodeType();

            var sndAction = eventSecond.Event.GetEventType();
            var sndType = eventSecond.Event.GetNodeType();

            // When node types differ, a deleted directory goes after the other event; otherwise
            // the non-file node goes first. Example: a new directory against a new file returns
            // -1, and a deleted directory against a file returns 1.
            if (firstType != sndType)
            {
                if (firstAction == EventType.Deleted && firstType == NodeType.Directory)
                    return 1;
                if (sndAction == EventType.Deleted && sndType == NodeType.Directory)
                    return -1;
                return firstType != NodeType.File ? -1 : 1;
            }

            // Each cell is the sign of the first rank minus the second, so actions are ordered
            // New, DataUpdated, PropertiesUpdated, Deleted, Conflict.
            int[,] expectedResult =
            {
             //                      NEW DATA PROP DEL CON
             //                      ========================
             /* NEW  */    { 0,   -1, -1, -1, -1 },
             /* DATA */    { 1,    0, -1, -1, -1 },
             /* PROP */    { 1,    1,  0, -1, -1 },
             /* DEL  */    { 1,    1,  1,  0, -1 },
             /* CON  */    { 1,    1,  1,  1,  0 }
            };

            // Ranks used as matrix indexes; the dictionary is rebuilt on every comparison.
            var eventComparer = new Dictionary<EventType, int>
            {
             //Order
             //Possible events
                { EventType.New, 0 },
                { EventType.DataUpdated, 1 },
                { EventType.PropertiesUpdated, 2 },
                { EventType.Deleted, 3 },
                { EventType.Conflict, 4 },
            };

            int firstVal;
            // An action without a rank sorts after a ranked one; if both lack a rank, this first
            // check returns 1.
            if (!eventComparer.TryGetValue(firstAction, out firstVal))
                return 1;

            int sndVal;
            if (!eventComparer.TryGetValue(sndAction, out sndVal))
                return -1;

            // get expected result from the matrix
            int result = expectedResult[firstVal, sndVal];
            if (result == 0) // events are equal, check directory structure
            {
                // Same node type and action means both events are deleted directories or neither,
                // so the sign flips for both alike. Normally shorter paths go first, parents
                // before children: a against a/b gives -1. For deleted directories it reverses: a
                // against a/b gives 1, so children are deleted before their parent.
                int directoryOrderStructureComp = firstType == NodeType.Directory && firstAction == EventType.Deleted ? -1 : 1;

                if (firstLen > sndLen)
                {
                    return directoryOrderStructureComp;
                }
                if (firstLen < sndLen)
                {
                    return -1 * directoryOrderStructureComp;
                }
                // Paths of equal length fall back to ordinal order, reversed for deleted
                // directories.
                return (string.CompareOrdinal(eventFirst.Event.Path, eventSecond.Event.Path)) * directoryOrderStructureComp;
            }
            return result;
        }

        /// <summary>
        /// Picks one event type for two differing sides by a fixed precedence: New, DataUpdated,
        /// Deleted, PropertiesUpdated, FailedPath, then New as fallback. For example, local
        /// PropertiesUpdated with remote Deleted gives Deleted. This differs from SortEventsByType,
        /// where Deleted ranks after PropertiesUpdated.
        /// </summary>
        public static EventType GetConflictEventType(EventType localEventType, EventType remoteEventType)
        {
            // Equal types are returned unchanged, including types outside the precedence list.
            if (localEventType == remoteEventType)
            {
                return localEventType;
            }
            if (localEventType == EventType.New || remoteEventType == EventType.New)
            {
                return EventType.New;
            }
            if (localEventType == EventType.DataUpdated || remoteEventType == EventType.DataUpdated)
            {
                return EventType.DataUpdated;
            }
            if (localEventType == EventType.Deleted || remoteEventType == EventType.Deleted)
            {
                return EventType.Deleted;
            }
            if (localEventType == EventType.PropertiesUpdated || remoteEventType == EventType.PropertiesUpdated)
            {
                return EventType.PropertiesUpdated;
            }
            if (localEventType == EventType.FailedPath || remoteEventType == EventType.FailedPath)
            {
                return EventType.FailedPath;
            }
            return EventType.New;
        }
        #endregion
    }
}
