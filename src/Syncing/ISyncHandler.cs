/*
 * Handles one compared event between a local and a remote replica. Run does the work, while events
 * report start, completion, conflicts, failed paths and progress updates. TotalLoad and
 * HandledLoad give the amounts behind progress, and GetTime returns a long.
 */
using System;
using log4net;
using SyncLib.Replica;

namespace SyncLib.Syncing
{
    public interface ISyncHandler
    {
        ICompareEvent CompareEvent { get; }
        ILocalReplica LocalReplica { get; }
        IRemoteReplica RemoteReplica { get; }
        int TotalLoad { get; }
        int HandledLoad { get; }
        event EventHandler<SyncHandleEventArgs> OnStart;
        event EventHandler<SyncHandleEventArgs> OnComplete;
        event EventHandler<SyncHandleEventArgs> OnConflict;
        event EventHandler<SyncHandleErrorEventArgs> OnFailedPath;
        event EventHandler<SyncHandleProgressionArgs> OnProgressionUpdate;

        long GetTime();
        void Run();
    }
}
