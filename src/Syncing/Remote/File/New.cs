/*
 * Creates a local copy of a file that appeared on the remote replica. The constructor weights the
 * work by the remote file size. Handle downloads the file through LocalReplica.AddFile, passing
 * UpdateLoad as a callback that advances HandledLoad, so progress can be measured against
 * TotalLoad. If a differing file already exists locally, the handler raises a conflict instead of
 * writing, unless the compare event is forced. Run times feed a static class-wide window exposed
 * by GetAvgTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyncLib.Database;
using SyncLib.Messaging;
using SyncLib.Replica;
using log4net;

namespace SyncLib.Syncing.Remote.File
{
    public class New : SyncHandler
    {
        private static List<TimeSpan> _LastHandleCompletionTimes = new List<TimeSpan>();
        private static TimeSpan _AvgCompletionTime = TimeSpan.FromSeconds(1);

        public static TimeSpan GetAvgTime() 
            { return _AvgCompletionTime; }

        public New(ICompareEvent pEvent, ILocalReplica pLocal, IRemoteReplica pRemote, ILog syncLog) : base(pEvent, pLocal, pRemote, syncLog)
        {
            try
            {
                // The size lookup happens at construction, so each instance queries the remote
                // replica before Handle runs.
                long cur_size = RemoteReplica.GetFileNode(CompareEvent.Event.Path).Size;
                // One load unit per started 10000 bytes: 25000 bytes gives ceil(2.5) = 3, and an
                // empty file gives 0.
                TotalLoad = (int)Math.Ceiling((decimal)cur_size / 10000);
            }
            catch (Exception) 
            {
                // On failure, TotalLoad keeps whatever value it already had.
                SyncLog.Debug("Getting remote file size failed weight is left to 1");
            }
        }

        protected override SyncHandleResult Handle()
        {
            if (LocalReplica.NodeExists(CompareEvent.Event.Path))
            {
                // These lookups sit outside any try, so their failures reach the caller unwrapped.
                IFileNode localNode = LocalReplica.GetFileNode(CompareEvent.Event.Path);
                IFileNode remoteNode = RemoteReplica.GetFileNode(CompareEvent.Event.Path);
                // An identical local file means the creation is already done.
                if (localNode.Equals(remoteNode))
                {
                    SyncLog.Info(string.Format("-----> Creating local file: local and remote file node are already the same, nothing to do for {0}", CompareEvent.Event.Path));
                    return SyncHandleResult.Success;
                }

                // Without Force, an existing different file is a conflict: listeners are notified
                // through InvokeOnConflict, and the result code tells the caller nothing was
                // written.
                if (!CompareEvent.Force)
                {
                    InvokeOnConflict(this, SyncHandleEventArgs.GetEventArgs(CompareEvent));
                    SyncLog.Info(string.Format("Conflict creating a local file:{0} already exists{1}Creating conflict handler", CompareEvent.Event.Path, Environment.NewLine));
                    return SyncHandleResult.ConflictLocalNewFileAlreadyExists;
                }
                
                // With Force, the remote file is added even though a local node exists at the
                // path.
                try
                {
                    LocalReplica.AddFile(remoteNode, RemoteReplica, UpdateLoad);
                    SyncLog.Info(string.Format("-----> Created local file {0}", CompareEvent.Event.Path));
                   return SyncHandleResult.Success;
                }
                catch (RequestMessageTimeoutException)
                {
                    throw;
                }
                catch (RequestMessageException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    string message = string.Format("Creating a local file {0} failed", CompareEvent.Event.Path);
                    SyncLog.Error(message, e);
                    throw SyncHandlerException.GetException(message, e, CompareEvent.Event, SyncHandleResult.NewFailed);
                }
            }
            else
            {
                try
                {
                    // No local node: the handler fetches the remote node and adds it directly,
                    // with no conflict check.
                    IFileNode remoteNode = RemoteReplica.GetFileNode(CompareEvent.Event.Path);
                    LocalReplica.AddFile(remoteNode, RemoteReplica, UpdateLoad);
                    SyncLog.Info(string.Format("-----> Created local file {0}", CompareEvent.Event.Path));
                    return SyncHandleResult.Success;
                }
                catch (RequestMessageTimeoutException)
                {
                    throw;
                }
                catch (RequestMessageException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    string message = string.Format("Creating a local file {0} failed", CompareEvent.Event.Path);
                    SyncLog.Error(message, e);
                    throw SyncHandlerException.GetException(message, e, CompareEvent.Event, SyncHandleResult.NewFailed);
                }
            }
        }

        /// <summary>
        /// Passed to AddFile; each invocation adds one unit to HandledLoad.
        /// </summary>
        private void UpdateLoad()
        {
            HandledLoad++;
        }

        protected override void UpdateAvgTime(TimeSpan elapsedTime, bool finished)
        {
            if (finished)
            {
                _LastHandleCompletionTimes.Add(elapsedTime);
                if (_LastHandleCompletionTimes.Count > 10)
                    _LastHandleCompletionTimes.RemoveAt(0);
            }
            else
            {
                if (_LastHandleCompletionTimes.Count == 0)
                    _LastHandleCompletionTimes.Add(elapsedTime);
                else
                    _LastHandleCompletionTimes[_LastHandleCompletionTimes.Count - 1] = _LastHandleCompletionTimes.Last().Add(elapsedTime);
            }
            _AvgCompletionTime = CalculateAvgTimeSpan(_LastHandleCompletionTimes);
        }
    }
}
