using System;
using SyncLib.Database;

namespace SyncLib.Utilities
{
    public static class Extensions
    {
        /// <summary>
        /// The event's state as one log line
        /// </summary>
        public static string GetObjectState(this Event pEvent)
        {
            return $"Path={pEvent.Path} NodeType={pEvent.NodeType} EventType={pEvent.EventType} SyncType={pEvent.SyncType} " +
                $"SyncStatus={pEvent.SyncStatus} SyncDirection={pEvent.SyncDirection} HighPriority={pEvent.HighPriority}";
        }

        /// <summary>
        /// The time span rounded to the given number of decimals of a second
        /// </summary>
        public static TimeSpan RoundSeconds(this TimeSpan pTimeSpan, int pDecimals)
        {
            return TimeSpan.FromSeconds(Math.Round(pTimeSpan.TotalSeconds, pDecimals));
        }
    }
}
