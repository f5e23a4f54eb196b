/*
 * Timestamps of the last sync and last full sync as read from the database. SyncDstamp and
 * FullsyncDstamp are nullable and may hold no value.
 */
using System;

namespace SyncLib.Syncing
{
   public interface ISyncTimerComponent
    {

        DateTime LastFullSyncDstampFromDatabase { get; set; }

        DateTime LastSyncDstampFromDatabase { get; set; }
        DateTime? SyncDstamp { get; set; }
        DateTime? FullsyncDstamp { get; set; }
    }
}
