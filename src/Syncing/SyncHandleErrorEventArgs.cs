/*
 * Event data for a failed handling step: the event that failed and the SyncError it raised, both
 * fixed at construction.
 */
using SyncLib.Database;
using System;

namespace SyncLib.Syncing
{
    public class SyncHandleErrorEventArgs : EventArgs
    {
        public SyncError Error { get; private set; }

        public Event FailedEvent { get; private set; }

        public SyncHandleErrorEventArgs(Event @event, SyncError error)
        {
            Error = error;
            FailedEvent = @event;
        }
    }
}
