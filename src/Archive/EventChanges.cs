using System.Collections.Generic;
using DB;
using SyncLib.Database;
using SyncLib.Replica;
using SyncLib.Utilities;
using System.Linq;

namespace SyncLib.Archive
{
    public class EventChanges
    {
        public delegate void EventsChanged(ILocalReplica pReplica, List<Event> pEvents);

        /// <summary>
        /// Event invoked when events are updated.
        /// </summary>
        public static event EventsChanged EventsUpdated;

        /// <summary>
        /// Event invoked when events are deleted.
        /// </summary>
        public static event EventsChanged EventsDeleted;

        #region Invoke Events

        public void InvokeEventsUpdated(ILocalReplica replica, List<Event> events)
        {
            // The events are static, so handlers hear calls made through any instance. This check
            // skips the call when nobody has subscribed; the list is passed on unfiltered.
            if (EventsUpdated != null)
            {
                EventsUpdated(replica, events);
            }
        }

        public void InvokeEventsDeleted(ILocalReplica pReplica, List<Event> pEvents)
        {
            if (pEvents != null)
            {
                //Event objects sometimes comes as null, so we manually filter for one final time.
                if (pEvents.Any(e => e != null))
                {
                    // Handlers get a new list with nulls removed; a null or all-null list raises
                    // nothing.
                    if (EventsDeleted != null) EventsDeleted(pReplica, pEvents.Where(e => e != null).ToList());
                }
            }
        }

        #endregion
    }
}
