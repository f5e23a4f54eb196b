/*
 * Event data that pairs a compare event with its handling result. It is built through the static
 * factories, and the single-argument form reports Success.
 */
using SyncLib.Database;
using System;

namespace SyncLib.Syncing
{
    public class SyncHandleEventArgs : EventArgs
    {
        /// <summary>
        /// Unknown remains only for instances created with the implicit parameterless constructor
        /// instead of the factories.
        /// </summary>
        public SyncHandleResult Code { get; private set; } = SyncHandleResult.Unknown;

        public ICompareEvent Event { get; private set; }

        public static SyncHandleEventArgs GetEventArgs(ICompareEvent pEvent)
            => new SyncHandleEventArgs() { Code = SyncHandleResult.Success, Event = pEvent };

        public static SyncHandleEventArgs GetEventArgs(ICompareEvent pEvent, SyncHandleResult pCode)
            => new SyncHandleEventArgs() { Code = pCode, Event = pEvent };
    }
}
