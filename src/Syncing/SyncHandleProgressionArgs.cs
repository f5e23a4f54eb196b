/*
 * Event data that counts how many sync handlers have completed out of the total.
 */
using System;

namespace SyncLib.Syncing
{
    public class SyncHandleProgressionArgs : EventArgs
    {
        public int CompletedHandlers { get; private set; }

        /// <summary>
        /// The total defaults to 1, so the parameterless form reads as 0 of 1 and never divides by
        /// zero in a ratio.
        /// </summary>
        public int TotalHandlers { get; private set; } = 1;

        public SyncHandleProgressionArgs() { }

        public SyncHandleProgressionArgs(int completedHandlers, int totalHandlers)
        {
            CompletedHandlers = completedHandlers;
            TotalHandlers = totalHandlers;
        }

        public SyncHandleProgressionArgs(SyncHandleProgressionArgs args, int completedHandlers, int totalHandlers)
        {
            CompletedHandlers = completedHandlers;
            TotalHandlers = totalHandlers;
        }
    }
}
