/*
 * Mirrors a remote directory deletion by removing the directory from the local replica. Handle
 * first checks whether the path exists locally, then deletes it as a directory node. Request
 * failures pass through untouched, while any other failure is logged and wrapped with the
 * DeleteFailed result. Run times feed a static window shared by all instances of this class, from
 * which GetAvgTime is served.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyncLib.Database;
using SyncLib.Messaging;
using SyncLib.Replica;
using log4net;

namespace SyncLib.Syncing.Remote.Directory
{
    public class Deleted : SyncHandler
    {
        private static List<TimeSpan> _LastHandleCompletionTimes = new List<TimeSpan>();
        private static TimeSpan _AvgCompletionTime = TimeSpan.FromSeconds(1);

        public static TimeSpan GetAvgTime() 
            { return _AvgCompletionTime; }

        public Deleted(ICompareEvent pEvent, ILocalReplica pLocal, IRemoteReplica pRemote, ILog syncLog) : base(pEvent, pLocal, pRemote, syncLog)
        {
        }

        protected override SyncHandleResult Handle()
        {
            // A directory already gone locally counts as success, so replaying the same delete is
            // harmless. This check sits outside the try, so its own exceptions are not wrapped.
            if (!LocalReplica.NodeExists(CompareEvent.Event.Path))
            {
                SyncLog.Info(string.Format("-----> Delete local directory: directory does not exist locally, nothing to do for  {0}", CompareEvent.Event.Path));
                return SyncHandleResult.Success;
            }

            try
            {
                LocalReplica.Delete(CompareEvent.Event.Path, NodeType.Directory);
                SyncLog.Info(string.Format("-----> Deleted local directory {0}", CompareEvent.Event.Path));
                return SyncHandleResult.Success;
            }
            catch (RequestMessageTimeoutException)
            {
                // Timeout and request errors are rethrown unchanged, which keeps them out of the
                // generic catch below.
                throw;
            }
            catch (RequestMessageException)
            {
                throw;
            }
            catch (Exception e)
            {
                string message = string.Format("Deleting a local directory {0} failed", CompareEvent.Event.Path);
                SyncLog.Error(message, e);
                // Wrapping attaches the event and DeleteFailed, so the caller can tell a local
                // delete failure from a messaging one.
                throw SyncHandlerException.GetException(message, e, CompareEvent.Event, SyncHandleResult.DeleteFailed);
            }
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
