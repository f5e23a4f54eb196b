using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using log4net;
using SyncLib.Database;
using SyncLib.Ioc;
using SyncLib.Archive;
using Unity;
using Unity.Resolution;

[assembly:InternalsVisibleTo("SyncLibTests")]
[assembly: InternalsVisibleTo("SyncLibServerTests")]
namespace SyncLib.Replica
{
    /// <summary>
    /// This class helps ILocalReplicas to modify their event archive.
    /// It processes created events and merges them when they modify the same Node.
    /// (e.g. Creating a file and afterwards changing its content will result in one New Event)
    /// After Sync the EventArchive of a Replica should contain zero events.
    /// </summary>
    public class EventHelper
    {
        /// <summary>
        /// Static event for GUi to listen to changes of the Archive
        /// </summary>
        public static EventChanges EventChanged { get; private set; } = new EventChanges();

        /// <summary>
        /// When false, added and deleted events raise no EventChanged call. Direction updates never
        /// raise one either way.
        /// </summary>
        public bool NotifyEventChanges { get; set; } = true;
            
        private  ILocalReplica Replica;
        private DB.Context.IDbInfo DbInfo;
        private static readonly ILog Log = LogManager.GetLogger(typeof(EventHelper));

        public EventHelper(ILocalReplica pReplica, DB.Context.IDbInfo pDbInfo)
        {
            Replica = pReplica;
            this.DbInfo = pDbInfo;
        }

        /// <summary>
        /// Creates Events in a replica's database for all pReplicaEvents
        /// </summary>
        /// <param name="pReplicaEvents">Filesystem events that the Eventhelper should create archive events
        /// for</param>
        /// <remarks>rename events are ignored, because they are created as a combination of filesystem events
        /// that preserved the origin node path information have been recycled into rename events by the eventprocessor</remarks>
        public void CreateEvents(List<IReplicaEvent> pReplicaEvents)
        {
            // Events are merged in list order against the archive, so a New followed by a
            // DataUpdated for the same path ends up as one New. A failing event is only logged,
            // and the rest of the batch still goes through.
            foreach (IReplicaEvent replicaEvent in pReplicaEvents)
            {
                try
                {
                    if (replicaEvent.EventType == ReplicaEventType.SyncRename)
                        continue;
                    CreateEvent(replicaEvent);
                }
                catch (Exception e)
                {
                    Log.Info($"An exception occurred while creating an event for path: \"{replicaEvent.Path}\"\n" +
                             $"  --> {e.Message}");
                }
            }
        }

        public void CreateEvent(IReplicaEvent pReplicaEvent)
        {
            // determine new event
            EventInfoBuilder newEventInfoBuilder = new EventInfoBuilder(DetermineEventType(pReplicaEvent), DetermineNodeType(pReplicaEvent), pReplicaEvent.Path, "");
            // The second SetSyncStatus call takes the SyncDirection and so sets the direction, not
            // the status.
            newEventInfoBuilder.SetSyncStatus(SyncStatus.ToSync)
                .SetSyncStatus(SyncDirection.TwoWay)
                .SetSyncType(pReplicaEvent.SyncPathType)
                .SetHighPrio(false);
            
            Event newEvent = new Event(newEventInfoBuilder.Info);
            // A null result means the event was merged into or cancelled against an existing one,
            // so nothing is added and no listener is told.
            newEvent = OverrideEventIfRequired(newEvent);
            if (newEvent == null)
                return;
            
            // The merge steps have already committed in their own units of work before this add
            // runs.
            using (IArchiveUnitOfWork context = SynclibContainer.Get().Resolve<IArchiveUnitOfWork>("base", new ParameterOverride("databaseInfo", DbInfo)))
            {
                context.Events.Add(newEvent);
                context.Complete();
               
                // Listeners are called only after Complete, so they see committed rows.
                if (NotifyEventChanges)
                {
                    EventChanged?.InvokeEventsUpdated(Replica, new List<Event> { newEvent });
                }
            }
        }

        private EventType DetermineEventType(IReplicaEvent pReplicaEvent)
        {
            switch (pReplicaEvent.EventType)
            {
                case ReplicaEventType.New: return EventType.New;
                case ReplicaEventType.Deleted: return EventType.Deleted;
                // The type depends on what is on disk when the event is processed. A DataUpdated
                // on a path that is now a directory is stored as PropertiesUpdated.
                case ReplicaEventType.DataUpdated:
                    if (Directory.Exists(pReplicaEvent.FullPath))
                    {
                        return EventType.PropertiesUpdated;
                    }
                    return EventType.DataUpdated;
                case ReplicaEventType.PropertiesUpdated: return EventType.PropertiesUpdated;
                // SyncRename and any unmapped type throw here. CreateEvents logs the throw and
                // moves on, while direct callers of CreateEvent receive it.
                default: throw new Exception("Could not determine the Event Type of the filesystem event");
            }
        }

        private NodeType DetermineNodeType(IReplicaEvent pReplicaEvent)
        {
            
            // Remote changes carry their own node type, so the local filesystem is not consulted.
            if (pReplicaEvent.SyncPathType == SyncPathType.RemoteChange)
            {
                return pReplicaEvent.NodeType; // if remote change then the replica event contains the node type
            }
            if (pReplicaEvent.EventType != ReplicaEventType.Deleted) // when file is deleted, it is not possible to determine node type
            {
                if (Directory.Exists(pReplicaEvent.FullPath))
                {
                    return NodeType.Directory;
                }
                if (File.Exists(pReplicaEvent.FullPath))
                {
                    return NodeType.File;
                }
                // A path that is neither a directory nor a file by now, for example one already
                // removed again, throws. CreateEvents logs this and skips it.
                throw new Exception($"File with path \"{pReplicaEvent.Path}\" could not be found on filesystem");
            }
            else
            {
                // For deletions the type comes from the archive's record of the node, and the call
                // throws if the archive has no such node.
                INodeInfo node = Replica.GetNode(pReplicaEvent.Path);
                if (node == null)
                {
                    throw new Exception($"File with path \"{pReplicaEvent.Path}\" could not be found in archive");
                }
                return node.Type;
            }
        }

       
        
        /// <summary>
        /// Checks whether a newly created Event should overwrite an existing Event In the Event Archive. Or cancel out a different Event.
        /// </summary>
        /// <param name="pNewEvent"></param>
        /// <returns></returns>
        private Event OverrideEventIfRequired(Event pNewEvent)
        {
            // Only a pending event with the same path and sync path type that is still ToSync is
            // merged. If that event is already in progress, the new event is stored beside it.
            using (IArchiveUnitOfWork context = SynclibContainer.Get().Resolve<IArchiveUnitOfWork>("base", new ParameterOverride("databaseInfo", DbInfo)))
            {
                
                Event existingEvent =
                    context.Events.GetByPathAndSyncPath(pNewEvent.Path, pNewEvent.GetSyncType());
                if (existingEvent == null ||
                    existingEvent.GetSyncStatus() != SyncStatus.ToSync) // no event exists, or event is in-progress
                    return pNewEvent;

                // Merge rules in short: New then Deleted leaves nothing. Deleted then New on a
                // file becomes DataUpdated, and on a directory stays New. A later DataUpdated or
                // PropertiesUpdated folds into an existing New. Deleted replaces anything else.
                switch (pNewEvent.GetEventType())
                {
                    case EventType.New:
                        // Any existing event other than Deleted absorbs the incoming New, and
                        // nothing is stored.
                        switch (existingEvent.GetEventType())
                        {
                            case EventType.Deleted:
                                DeleteEvent(existingEvent);
                                if(pNewEvent.GetNodeType() == NodeType.File)
                                {
                                    pNewEvent.SetEventType(EventType.DataUpdated);
                                }
                                return pNewEvent;

                            // Not possible for a new file/directory to already be new
                            default: return null; 
                        }
                    case EventType.Deleted:
                        // The node was created and removed before any sync, so both events cancel
                        // and the archive keeps neither.
                        if (existingEvent.GetEventType() == EventType.New)
                        {
                            DeleteEvent(existingEvent);
                            return null;
                        }
                        DeleteEvent(existingEvent); // other existing events are overridden by a deleted event
                        return pNewEvent;
                    case EventType.DataUpdated:
                        switch (existingEvent.GetEventType())
                        {
                            case EventType.New:
                                UpdateExistingEventSyncDirection(existingEvent, SyncDirection.TwoWay); // content of new file has been changed, event remains new, so delete the updated event
                                return null;
                            default:
                                DeleteEvent(existingEvent);
                                return pNewEvent;
                        }

                    case EventType.PropertiesUpdated:
                        switch (existingEvent.GetEventType())
                        {
                            // The existing event already covers a property change; its direction
                            // is reset to TwoWay and the new event is dropped.
                            case EventType.DataUpdated:
                            case EventType.New:
                            case EventType.PropertiesUpdated:
                                UpdateExistingEventSyncDirection(existingEvent, SyncDirection.TwoWay);
                                return null; // content of new file has been changed, event remains dataupdated, so delete the properties modified event
                            case EventType.Deleted:
                                DeleteEvent(existingEvent);
                                if(pNewEvent.GetNodeType() == NodeType.File)
                                {
                                    pNewEvent.SetEventType(EventType.DataUpdated);
                                }
                                return pNewEvent;
                            default: 
                                DeleteEvent(existingEvent);
                                return pNewEvent;
                        }

                    default:
                        DeleteEvent(existingEvent);
                        return pNewEvent;
                }
            }
        }

        private bool CheckParentEvents(Event pNewEvent)
        {
            List<string> lstPaths = new List<string>();
            string path = "";
            // Builds every prefix of the path, the path itself included. For example "a/b/c" gives
            // "a", "a/b" and "a/b/c", and empty parts from leading or doubled separators are
            // skipped.
            foreach (string part in pNewEvent.Path.Split(Path.DirectorySeparatorChar)) {
                if (part == "") {
                    continue;
                }

                path = path + (string.IsNullOrEmpty(path) ? part : Path.DirectorySeparatorChar + part);
                lstPaths.Add(path);
            }
            
            using (IArchiveUnitOfWork context = SynclibContainer.Get().Resolve<IArchiveUnitOfWork>("base", new ParameterOverride("databaseInfo", DbInfo)))
            {
                // True if any archived event on one of those prefixes has the same event type as
                // the new one.
                if (context.Events.GetAll().Where(e => lstPaths.Contains(e.Path)).ToList().Any(e=>e.EventType == pNewEvent.EventType))
                {
                    return true;
                }
            }

            return false;
        }

        private void DeleteEvent(Event pEvent)
        {
            using (IArchiveUnitOfWork context = SynclibContainer.Get().Resolve<IArchiveUnitOfWork>("base", new ParameterOverride("databaseInfo", DbInfo)))
            {
                context.Events.Remove(pEvent);
                context.Complete();
                
                if (NotifyEventChanges)
                {
                    EventChanged?.InvokeEventsDeleted(Replica, new List<Event>() { pEvent });
                }
            }
        }

        private void UpdateExistingEventSyncDirection(Event pEvent, SyncDirection pNewSyncDirection)
        {
            // Writes only when the direction actually changes, and no EventChanged notification is
            // raised for it.
            if (pEvent.GetSyncDirection() != pNewSyncDirection)
            {
                using (IArchiveUnitOfWork context = SynclibContainer.Get().Resolve<IArchiveUnitOfWork>("base", new ParameterOverride("databaseInfo", DbInfo)))
                {
                    // update the sync direction of the event
                    pEvent.SetSyncDirection(pNewSyncDirection);
                    context.Events.Update(pEvent);
                    context.Complete();
                }
            }
        }

        /// <summary>
        /// Checks whether an event has not been synchronized yet 
        /// </summary>
        /// <returns> Returns boolean indicating whether replica is completely synchronized </returns>
        public bool SyncRequired()
        {
            using (var context = SynclibContainer.Get().Resolve<IArchiveUnitOfWork>("base", new ParameterOverride("databaseInfo", DbInfo)))
            {
                // An empty list means nothing to sync. Otherwise only events still ToSync count,
                // and events already in progress do not.
                List<Event> notSyncedEvents = Replica.GetNewEvents();
                if (notSyncedEvents.Count == 0)
                {
                    return false;
                }

                return notSyncedEvents.Any(evnt => evnt.GetSyncStatus() == SyncStatus.ToSync);
            }
        }
     }
}
