/*
 * Holds the outcome of comparing sync events. CompareEvent wraps an Event together with its
 * conflict state, and EventConflict records the event type and sync direction seen on each side.
 * Two exception types carry the path and result of a failed handler, or the id of a cancelled
 * sync. A CompareEvent is a conflict exactly while it holds an EventConflict: SetConflict fills
 * one in and ResolveConflict clears both.
 */
using SyncLib.Database;
using System;
using System.Collections.Concurrent;

namespace SyncLib.Syncing
{
    public class CompareEvent : ICompareEvent
    {
        public Event Event { get; private set; }

        public bool IsConflict { get; private set; } = false;

        /// <summary>
        /// Negotiate is set only through the constructor, and the single-argument form leaves it
        /// false.
        /// </summary>
        public bool Negotiate { get; private set; } = false;

        /// <summary>
        /// Force is the only publicly settable flag; the other state changes only through the
        /// constructor, SetConflict and ResolveConflict.
        /// </summary>
        public bool Force { get; set; } = false;

        public EventConflict ConflictTypes { get; private set; } = null;

        /// <summary>
        /// Builds a plain event with no conflict and no negotiation.
        /// </summary>
        public CompareEvent(Event evnt) : this(evnt, null, false) { }

        public CompareEvent(Event evnt, EventConflict conflictTypes, bool negotiate)
        {
            Event = evnt;
            Negotiate = negotiate;
            ConflictTypes = conflictTypes;
            // The flag is derived from the conflict types, so passing null means no conflict.
            IsConflict = ConflictTypes != null;
        }

        public void SetConflict(Event local, Event remote)
        {
            // Either event may be null, in which case EventConflict records Unknown and TwoWay for
            // that side. IsConflict always becomes true, because a new object is never null.
            ConflictTypes = new EventConflict(local, remote);
            IsConflict = ConflictTypes != null;
        }

        /// <summary>
        /// The flag and the types are cleared together so they stay consistent; Force and Negotiate
        /// are left unchanged.
        /// </summary>
        public void ResolveConflict()
        {
            IsConflict = false;
            ConflictTypes = null;
        }
    }

    /// <summary>
    /// Records each side's event type and sync direction for one conflicting path.
    /// </summary>
    public class EventConflict
    {
        public EventType LocalEventType { get; private set; }

        public EventType RemoteEventType { get; private set; }

        public SyncDirection LocalSyncDirection { get; private set; }

        public SyncDirection RemoteSyncDirection { get; private set; }

        public EventConflict(Event local, Event remote)
        {
            // A null side is recorded as EventType.Unknown with SyncDirection.TwoWay.
            LocalEventType = local != null ? local.GetEventType() : EventType.Unknown;
            RemoteEventType = remote != null ? remote.GetEventType() : EventType.Unknown;
            LocalSyncDirection = local != null ? local.GetSyncDirection() : SyncDirection.TwoWay;
            RemoteSyncDirection = remote != null ? remote.GetSyncDirection() : SyncDirection.TwoWay;
        }

        /// <summary>
        /// When only event types are known, both directions are set to TwoWay.
        /// </summary>
        public EventConflict(EventType localEventType, EventType remoteEventType)
        {
            LocalEventType = localEventType;
            RemoteEventType = remoteEventType;
            LocalSyncDirection = SyncDirection.TwoWay;
            RemoteSyncDirection = SyncDirection.TwoWay;
        }

        public EventConflict(EventType localEventType, EventType remoteEventType, SyncDirection localSyncDir, SyncDirection remoteSyncDir)
        {
            LocalEventType = localEventType;

            RemoteEventType = remoteEventType;

            LocalSyncDirection = localSyncDir;

            RemoteSyncDirection = remoteSyncDir;
        }
    }

    public class SyncHandlerException : Exception
    {
        public SyncHandleResult Result { get; private set; }

        /// <summary>
        /// The UNKNOWN_PATH default is overwritten by every constructor with the given path, even
        /// when that path is null.
        /// </summary>
        public string Path { get; protected set; } = UNKNOWN_PATH;

        public const string UNKNOWN_PATH = "Unknown";

        public SyncHandlerException(string message, string pPath, SyncHandleResult pSyncHandleResult)
            : base(message)
        {
            Path = pPath;
            Result = pSyncHandleResult;
        }

        public SyncHandlerException(string message, Exception inner, string pPath, SyncHandleResult pSyncHandleResult)
            : base(message, inner)
        {
            Path = pPath;
            Result = pSyncHandleResult;
        }

        /// <summary>
        /// The factories take the path from the event and use SyncHandleResult.Unknown unless a
        /// result is given; a null event throws when Path is read.
        /// </summary>
        public static SyncHandlerException GetException(string message, Event evnt)
            => new SyncHandlerException(message, evnt.Path, SyncHandleResult.Unknown);

        public static SyncHandlerException GetException(string message, Exception inner, Event evnt)
            => new SyncHandlerException(message, inner, evnt.Path, SyncHandleResult.Unknown);

        public static SyncHandlerException GetException(string message, Event evnt, SyncHandleResult SyncHandleResult)
            => new SyncHandlerException(message, evnt.Path, SyncHandleResult);

        public static SyncHandlerException GetException(string message, Exception inner, Event evnt, SyncHandleResult SyncHandleResult)
            => new SyncHandlerException(message, inner, evnt.Path, SyncHandleResult);
    }

    public class SyncCancelledException : Exception
    {
        /// <summary>
        /// The id over the sync that initiated the error
        /// </summary>
        public Guid SyncID { get; set; }

        public SyncCancelledException(Guid pSyncID, string pMessage) : base(pMessage) => SyncID = pSyncID;
    }
}
