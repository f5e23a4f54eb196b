using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using SyncLib.Utilities;

namespace SyncLib.Database
{
    /// <summary>
    /// The events of a replica's SQLite archive
    /// </summary>
    public class SqliteEventRepository : EventRepository
    {
        public SqliteEventRepository(ArchiveContext context) : base(context) { }

        public override List<Event> GetEventsByWorkspace(string workspaceName)
        {
            return Find(e => e.WorkspaceName == workspaceName).ToList();
        }

        /// <summary>
        /// The events of the archive are the changes that have not been synced yet
        /// </summary>
        public override List<Event> GetNewEvents(string pWorkspaceName, string pLocationId, List<string> pAccountNames)
        {
            return GetAll().ToList();
        }

        public override int GetNewEventCount(string pWorkspaceName, string pLocationId, List<string> pAccountNames)
        {
            return GetNewEvents(pWorkspaceName, pLocationId, pAccountNames).Count;
        }

        public override int GetNewEventCountByLocationID(string pWorkspaceName, string pLocationId, List<string> pAccountNames)
        {
            return Count(e => e.LocationId == pLocationId);
        }

        public override Tuple<bool, string> FullSyncRequired(string pWorkspaceName, string pLocationId, List<string> pAccountNames)
        {
            // Only the presence of the LastFullSyncDstamp setting counts, not its value.
            if (_eventContext.Settings.Any(s => s.Name == "LastFullSyncDstamp"))
                return new Tuple<bool, string>(false, null);
            return new Tuple<bool, string>(true, "No full sync recorded for location " + pLocationId);
        }

        public override void Reset()
        {
            // Every event goes back to ToSync, whatever its present status.
            SetEventStatusForAll(SyncStatus.ToSync);
        }

        public override List<Event> GetByStatusAndDirection(IEventInfo info)
        {
            // The cast throws InvalidCastException when info is not an IClientEventInfo.
            var clientInfo = (IClientEventInfo)info;
            // Status and direction are stored as enum names, so they are compared as strings.
            string status = clientInfo.SyncStatus.ToString();
            string direction = clientInfo.SyncDirection.ToString();
            return Find(e => e.SyncStatus == status && e.SyncDirection == direction).ToList();
        }

        public override List<Event> GetByStatusAndDirectionWithPrio(IEventInfo info)
        {
            // The priority is stored as the text of a bool, "True" or "False".
            string priority = ((IClientEventInfo)info).HighPriority.ToString();
            return GetByStatusAndDirection(info).Where(e => e.HighPriority == priority).ToList();
        }

        /// <summary>
        /// A path under a directory that has an event gets the event of that directory
        /// </summary>
        public override Event CreateIfParentExists(string pFilePath)
        {
            string path = PathHelper.NormalizeRelativePath(pFilePath);
            string parentPath = PathHelper.GetParent(path);
            var parent = GetByPath(parentPath);
            // Returns null for the root path, when the parent has no event, or when this path
            // already has one.
            if (path == "" || parent == null || GetByPath(path) != null)
                return null;
            // With no node stored for the path, the event is recorded as a File.
            var node = _eventContext.Nodes.FirstOrDefault(n => n.Path == path);
            var @event = new Event
            {
                Path = path,
                Parent = parentPath,
                NodeType = node != null ? node.GetNodeType().ToString() : NodeType.File.ToString(),
                EventType = parent.EventType,
                SyncType = parent.SyncType,
                SyncStatus = parent.SyncStatus,
                SyncDirection = parent.SyncDirection,
                HighPriority = parent.HighPriority,
                WorkspaceName = parent.WorkspaceName,
                LocationId = parent.LocationId
            };
            Add(@event);
            return @event;
        }

        public override List<Event> ClearEvents()
        {
            var events = GetAll().ToList();
            // The events are removed one by one through the repository, and the removed list is
            // returned to the caller.
            events.ForEach(Remove);
            return events;
        }

        public override bool Truncate()
        {
            // ExecuteDelete empties the table at once, without SaveChanges, and leaves events
            // already tracked by the context as they are.
            _eventContext.Events.ExecuteDelete();
            return true;
        }
    }
}
