/*
 * Event data carrying one flag, fixed at construction, that tells handlers whether to start a new
 * sync.
 */
using System;

namespace SyncLib.Archive
{
    public class IndexCompletedEventArgs : EventArgs
    {
        public bool StartNewSync { get; private set; }

        public IndexCompletedEventArgs(bool startNewSync)
        {
            StartNewSync = startNewSync;
        }
    }
}
