/*
 * Repository for Event rows keyed by relative path: lookups and deletes match Path exactly and act
 * on the first match. Create turns an absolute path into a relative one by stripping the info's
 * root. It then either inserts a new event or overwrites status and type on the existing one, so
 * repeated changes to one file share one row. The status helpers rewrite SyncStatus and return
 * only the rows they actually changed. Queries through _eventContext need an ArchiveContext;
 * store-specific queries are abstract.
 */
using System;
using System.IO;
using System.Linq;
using DB.Repository;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace SyncLib.Database {

    /// <summary>
    /// Represents the repository to get Event objects from the database
    /// where an event is a file or dir being created, having its content changed
    /// or having been deleted or renamed/moved
    /// </summary>
    public abstract class EventRepository : Repository<Event>, IEventRepository
    {
        /// <summary>
        /// The as-cast yields null when the repository was built with a context that is not an
        /// ArchiveContext, and every method reading _eventContext then fails.
        /// </summary>
        protected ArchiveContext _eventContext { get { return _context as ArchiveContext; } }
        protected EventRepository(ArchiveContext context) : base(context) { }
        protected EventRepository(DataOwnageContext context) : base(context) { }


        public Event GetByPath(string path)
        {
            var sqlPath = path;
            
            // Returns the first event whose Path equals the argument exactly, or null.
            return _eventContext.Events.Where(e => e.Path == sqlPath).FirstOrDefault();
        }
        public Event GetByPathAndSyncPath(string path, SyncPathType SyncPath)
        {
            var sqlPath = path;
            // SyncType is stored as the enum name, so the filter compares against its string form.
            var syncPath = SyncPath.ToString();
            
            return _eventContext.Events.Where(e => e.Path == sqlPath && e.SyncType == syncPath).FirstOrDefault();
        }
       
        public Event DeleteByPath(string path)
        {
            // Only the first event with this path is removed; the removed entity, or null, is
            // returned.
            var existing = Find(e => e.Path == path).FirstOrDefault();
            if (existing != null)
            {
                base.Remove(existing);
            }

            return existing;

        }

        public bool HasEventForPathAndTypes(List<EventType> eventTypes, string path)
        {
            // Checks every ancestor from GetParentPaths plus the path itself; e.g. "a\b\c.txt"
            // checks "a", "a\b" and "a\b\c.txt" (listed twice, which Contains ignores).
            var paths = GetParentPaths(path);
            paths.Add(path);

            // Event types are stored as names, so the list is converted before the query.
            var newEventTypes = new List<string>();
            foreach (var eventType in eventTypes)
            {
                newEventTypes.Add(eventType.ToString());
            }
            return _eventContext.Events.Any(o => newEventTypes.Contains(o.EventType) && paths.Contains(o.Path));

        }
        /// <summary>
        /// GetParentPaths ends with the full path, so the result includes events on the path itself
        /// as well as on its ancestors.
        /// </summary>
        public List<Event> GetParentEvents(string path)
        {
            var lstPaths = GetParentPaths(path);
            return _eventContext.Events.Where(o => lstPaths.Contains(o.Path)).ToList();
        }
        /// <summary>
        /// Splits only on backslashes and drops empty segments, building cumulative prefixes:
        /// "\a\b" yields "a" then "a\b", with no leading separator; an empty path yields an empty
        /// list.
        /// </summary>
        public List<string> GetParentPaths(string path)
        {
            var paths = new List<string>();
            string parentpath = "";
            var lstFolders = path.Split('\\');
            foreach (string sFolder in lstFolders)
            {
                if (sFolder != "")
                {
                    parentpath += !string.IsNullOrEmpty(parentpath) ? "\\" + sFolder : sFolder;
                    paths.Add(parentpath);
                }
            }
            return paths;
        }

        #region Adds

        /// <summary>
        /// The same info object serves every path, and Create writes Path (and, for client info,
        /// SyncStatus) onto it, so afterwards it reflects the last path.
        /// </summary>
        public List<Event> Create(IEnumerable<string> paths, IEventInfo info)
        {
            var events = new List<Event>();
            foreach (var path in paths)
            {
                //Do not replicate this part code, it will give you a FirstOrDefaultAsync bug on the next GetAll when using EF
                events.Add(this.Create(path, info));
            }

            return events;
        }

        /// <summary>
        /// when EventProcessor adds events to archiveDb create those events
        /// </summary>
        /// <param name="path"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        public Event Create(string path, IEventInfo info)
        {
            // The ordinal prefix check needs exact case; stripping keeps the root's last
            // character, e.g. root "C:\ws\" (6 chars) and path "C:\ws\a.txt" give Substring(5) =
            // "\a.txt", which is then normalized.
            if (!string.IsNullOrEmpty(info.RoothPath) && path.StartsWith(info.RoothPath, StringComparison.Ordinal))
            {
                path = path.Substring(info.RoothPath.Length - 1);
            }
            
            
            path = Utilities.PathHelper.NormalizeRelativePath(path);
            // Lookup uses the normalized path, so a new event and a later change to the same file
            // resolve to one row.
            var existingEvent = GetByPath(path);
            // When no event exists, only client and server info create one; any other info kind
            // falls through and the method returns null.
            if (existingEvent == null)          //If not add a new event
            {
                // The info is changed so that the Event built from it carries the normalized path.
                info.Path = path;
                // A new client event is forced to ToSync before the Event is built, overriding
                // whatever status the info had.
                if (info is IClientEventInfo)
                {
                    (info as IClientEventInfo).SyncStatus = SyncStatus.ToSync;
                    existingEvent = new Event(info as IClientEventInfo);
                    this.Add(existingEvent);
                }
                else if (info is IServerEventInfo)
                {
                    existingEvent = new Event(info as IServerEventInfo);
                    this.Add(existingEvent);
                }
            }
            else if (info is IClientEventInfo)
            {
                // An existing event is reset to ToSync and takes the new event type and direction;
                // priority is set to true whatever the info says, while path and node type keep
                // their stored values.
                var clientInfo = info as IClientEventInfo;
                existingEvent.SyncStatus = SyncStatus.ToSync.ToString();
                existingEvent.EventType = clientInfo.EventType.ToString();
                existingEvent.SyncDirection = clientInfo.SyncDirection.ToString();
                existingEvent.IsHighPriority = true;
                base.Update(existingEvent);
            }
            else if (info is IServerEventInfo)
            {
                // Server info refreshes only status and event type, leaving direction, priority,
                // workspace and location as stored; an existing event with any other info kind is
                // returned untouched.
                var serverInfo = info as IServerEventInfo;
                existingEvent.SyncStatus = SyncStatus.ToSync.ToString();
                existingEvent.EventType = serverInfo.EventType.ToString();
                base.Update(existingEvent);
            }
            return existingEvent;
        }
        #endregion

        #region Removes

        /// <summary>
        /// When PollingClientSocket removes event (Synced or Stolen)
        /// </summary>
        /// <param name="path"></param>
        /// <param name="roothPath"></param>
        /// <returns></returns>
        public Event ClearEvent(string path, string roothPath)
        {
            // Same root stripping as Create, keeping the root's final character; afterwards the
            // path is trimmed rather than passed through NormalizeRelativePath, so it matches only
            // if trimming yields the stored form.
            if (!string.IsNullOrEmpty(roothPath) && path.StartsWith(roothPath, StringComparison.Ordinal))
            {
                path = path.Substring(roothPath.Length - 1);
            }

            //Trims leading and trailing directory separators from the path param
            path = path.Trim(System.IO.Path.DirectorySeparatorChar);

            //Assuming '\' as that is how path strings are build up in enumfiles() and this in the root
            var existing = GetByPath(path);
            // Returns the entity read before deletion; DeleteByPath looks it up again by its
            // stored path and removes the first match.
            if (existing != null)
            {
                this.DeleteByPath(existing.Path);
                return existing;
            }
            return null;
        }



        #endregion

        #region Updates

        /// <summary>
        /// Set's event status based on the path parameter from 
        /// PollingWorsapcePath or OfflineSyncStarter
        /// </summary>
        /// <param name="pPath"></param>
        /// <param name="pStatus"></param>
        /// <returns></returns>
        public Event SetEventStatus(string pPath, SyncStatus pStatus)
        {
            // Returns null both when no event exists and when it already has this status; only an
            // actual change is written and returned.
            var existing = GetByPath(pPath);
            if (existing != null && !existing.SyncStatus.Equals(pStatus.ToString()))
            {
                existing.SyncStatus = pStatus.ToString();
                base.Update(existing);
                return existing;
            }

            return null;
        }

        public List<Event> SetEventStatusForAll(SyncStatus status)
        {
            var syncEvents = new List<Event>();
            // Every event is loaded, but only those whose status differs are updated and returned,
            // so an empty list means nothing changed.
            foreach (Event _event in GetAll())
            {
                if (_event.SyncStatus != status.ToString())
                {
                    _event.SyncStatus = status.ToString();
                    base.Update(_event);
                    syncEvents.Add(_event);
                }
            }
            return syncEvents;
        }

        public List<Event> DeleteByStatus(SyncStatus status)
        {

            // Each match is deleted through DeleteByPath, which removes the first event with that
            // path; the returned list holds the entities found before deletion.
            var existingEvents = Find(e => e.SyncStatus == status.ToString()).ToList();
            foreach (var evemt in existingEvents)
            {
                DeleteByPath(evemt.Path);
            }

            return existingEvents;

        }
        #endregion

        public List<Event> UpdateRange(List<Event> events)
        {
            foreach (var evt in events)
            {
                // Each event is updated one at a time, and the same list instance is returned.
                base.Update(evt);
            }
            return events;
        }

        #region Abstracts

        /// <summary>
        /// Store-specific queries, resets and bulk clears are left to subclasses.
        /// </summary>
        public abstract List<Event> GetEventsByWorkspace(string workspaceName);
        public abstract List<Event> GetNewEvents(string pWorkspaceName, string pLocationId, List<string> pAccountNames);
        public abstract int GetNewEventCount(string pWorkspaceName, string pLocationId, List<string> pAccountNames);
        public abstract int GetNewEventCountByLocationID(string pWorkspaceName, string pLocationId, List<string> pAccountNames);
        public abstract Tuple<bool, string> FullSyncRequired(string pWorkspaceName, string pLocationId, List<string> pAccountNames);
        public abstract void Reset();
        public abstract List<Event> GetByStatusAndDirection(IEventInfo info);
        public abstract List<Event> GetByStatusAndDirectionWithPrio(IEventInfo info);
        public abstract Event CreateIfParentExists(string pFilePath);

        public abstract List<Event> ClearEvents();

        public abstract bool Truncate();

        #endregion Abstracts
    

    }
}
