/*
 * Declares the event store the sync code reads and updates. It can create events for one or many
 * paths, and it can look them up by path, workspace, status and direction or parent path. It can
 * count or list new events for a workspace, location and set of accounts, change event status, and
 * clear, delete or truncate events. Basic storage operations come from the generic IRepository of
 * Event.
 */
using System;
using System.Collections.Generic;
using DB.Repository;

namespace SyncLib.Database
{
    public interface IEventRepository : IRepository<Event>
    {
        /// <summary>
        /// Batch form of Create: every path gets the same IEventInfo, and the created events come
        /// back as one list.
        /// </summary>
        List<Event> Create(IEnumerable<string> paths,IEventInfo info);
        Event Create(string path, IEventInfo info);
        Event CreateIfParentExists(string filePath);
        Event GetByPath(string path);
        Event GetByPathAndSyncPath(string path, SyncPathType SyncPath);
        List<Event> GetEventsByWorkspace(string workspaceName);
        List<Event> GetByStatusAndDirection(IEventInfo info);
        List<Event> GetByStatusAndDirectionWithPrio(IEventInfo info);
        List<Event> GetNewEvents(string workspaceName, String locationId, List<string> pAccountNames);
        /// <summary>
        /// Takes the same arguments as the count below; which filter each one applies to the
        /// location ID is up to the implementation.
        /// </summary>
        int GetNewEventCount(string pWorkspaceName, String pLocationId, List<string> pAccountNames);
        int GetNewEventCountByLocationID(string pWorkspaceName, String pLocationId, List<string> pAccountNames);
        bool HasEventForPathAndTypes(List<EventType> eventTypes, string path);
        List<Event> GetParentEvents(string path);
        List<string> GetParentPaths(string path);
        Event SetEventStatus(string pPath, SyncStatus pStatus);
        List<Event> SetEventStatusForAll(SyncStatus status);
        List<Event> UpdateRange(List<Event> events);
        void Reset();
        /// <summary>
        /// Returns a bool paired with a string instead of a plain bool, and takes the same
        /// workspace, location and account arguments as the new-event queries.
        /// </summary>
        Tuple<bool, string> FullSyncRequired(string pWorkspaceName, String pLocationId, List<string> pAccountNames);
        Event ClearEvent(string path, string roothPath);
        List<Event> ClearEvents();
        List<Event> DeleteByStatus(SyncStatus status);
        Event DeleteByPath(string pPath);
        bool Truncate();
    }
}
