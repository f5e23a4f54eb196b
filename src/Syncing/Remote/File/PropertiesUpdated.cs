/*
 * Applies a remote change in a file's properties to the local replica without a data transfer
 * step. Handle loads both nodes, returns success if they are already equal, and otherwise passes
 * the remote node to LocalReplica.UpdateNode. Messaging exceptions pass through unchanged;
 * anything else is logged and wrapped with the ProperiesUpdatedFailed result. Static timing fields
 * shared by all instances keep up to ten run times for GetAvgTime.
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
    public class PropertiesUpdated : SyncHandler
    {
        private static List<TimeSpan> _LastHandleCompletionTimes = new List<TimeSpan>();
        private static TimeSpan _AvgCompletionTime = TimeSpan.FromSeconds(1);

        public static TimeSpan GetAvgTime() 
            { return _AvgCompletionTime; }

        public PropertiesUpdated(ICompareEvent pEvent, ILocalReplica pLocal, IRemoteReplica pRemote, ILog syncLog) : base(pEvent, pLocal, pRemote, syncLog)
        {
        }

        protected override SyncHandleResult Handle()
        {           
            try
            {
                IFileNode localNode = LocalReplica.GetFileNode(CompareEvent.Event.Path);
                IFileNode remoteNode = RemoteReplica.GetFileNode(CompareEvent.Event.Path);
                // Equality of the two nodes is the test for whether any update is needed.
                if (localNode.Equals(remoteNode))
                {
                    SyncLog.Info(string.Format("-----> Updating local file properties: local and remote file node are already the same, nothing to do for {0}", CompareEvent.Event.Path));
                    return SyncHandleResult.Success;
                }

                // Unlike the data handlers, only the remote node is passed here, with no remote
                // replica to read from.
                LocalReplica.UpdateNode(remoteNode);
                SyncLog.Info(string.Format("-----> Updated local file properties {0}", CompareEvent.Event.Path));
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
                string message = string.Format("Updating properties of a local file {0} failed", CompareEvent.Event.Path);
                SyncLog.Error(message, e);
                // The wrapper carries the event and ProperiesUpdatedFailed, so the caller can
                // report which step failed.
                throw SyncHandlerException.GetException(message, e, CompareEvent.Event, SyncHandleResult.ProperiesUpdatedFailed);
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
            // Recomputed on every report, so GetAvgTime reflects partial runs too.
            _AvgCompletionTime = CalculateAvgTimeSpan(_LastHandleCompletionTimes);
        }
    }
}
