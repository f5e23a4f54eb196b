/*
 * Applies changed properties of a remote directory to the local replica. Handle reads the
 * directory node from both sides, returns Success without writing when they are equal, and
 * otherwise passes the remote node to the local UpdateNode. Request-message exceptions are
 * rethrown as they are; anything else is logged and wrapped with ProperiesUpdatedFailed. Run
 * timings feed this class's own rolling average.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using SyncLib.Messaging;
using SyncLib.Replica;

namespace SyncLib.Syncing.Remote.Directory {
    public class PropertiesUpdated : SyncHandler {
        private static List<TimeSpan> _LastHandleCompletionTimes = new List<TimeSpan>();
        private static TimeSpan _AvgCompletionTime = new TimeSpan(0, 0, 1);

        public static TimeSpan GetAvgTime() {
            return _AvgCompletionTime;
        }

        public PropertiesUpdated(ICompareEvent pEvent, ILocalReplica pLocal, IRemoteReplica pRemote, ILog syncLog) : base(pEvent, pLocal, pRemote, syncLog) {
        }

        protected override SyncHandleResult Handle() {
            try {
                var local = LocalReplica.GetDirectoryNode(CompareEvent.Event.Path);
                var remote = RemoteReplica.GetDirectoryNode(CompareEvent.Event.Path);

                // Equal nodes need no write, and the result is still Success, so the event counts
                // as handled.
                if (local.Equals(remote)) {
                    SyncLog.Info(string.Format("-----> Updating local directory properties: local and remote directory node are already the same, nothing to do for {0}", CompareEvent.Event.Path));
                    return SyncHandleResult.Success;
                }

                // The direction is remote to local: the remote node's values replace the local
                // ones.
                LocalReplica.UpdateNode(remote);
                SyncLog.Info(string.Format("-----> Updated local directory {0}", CompareEvent.Event.Path));
                return SyncHandleResult.Success;

            } catch (RequestMessageTimeoutException) {
                throw;
            } catch (RequestMessageException) {
                throw;
            } catch (Exception e) {
                var msg = string.Format("Updating properties of local directory {0} failed", CompareEvent.Event.Path);
                SyncLog.Error(msg, e);
                throw SyncHandlerException.GetException(msg, e, CompareEvent.Event, SyncHandleResult.ProperiesUpdatedFailed);
            }
        }

        protected override void UpdateAvgTime(TimeSpan elapsedTime, bool finished) {
            if (finished) {
                _LastHandleCompletionTimes.Add(elapsedTime);
                // When an eleventh finished timing arrives the oldest is dropped, so the average
                // is taken over at most the last ten.
                if (_LastHandleCompletionTimes.Count > 10)
                    _LastHandleCompletionTimes.RemoveAt(0);
            } else {
                if (_LastHandleCompletionTimes.Count == 0) {
                    _LastHandleCompletionTimes.Add(elapsedTime);
                } else {
                    _LastHandleCompletionTimes[_LastHandleCompletionTimes.Count - 1] = _LastHandleCompletionTimes.Last().Add(elapsedTime);
                }
            }

            _AvgCompletionTime = CalculateAvgTimeSpan(_LastHandleCompletionTimes);
        }
    }
}
