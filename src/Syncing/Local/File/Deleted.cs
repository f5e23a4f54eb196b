/*
 * Propagates a local file deletion to the remote replica. Handle asks the remote whether the path
 * exists and reports Success when it does not; otherwise it deletes the path as a file node.
 * Request-message exceptions are rethrown as they are, and any other failure is logged and wrapped
 * in a SyncHandlerException with DeleteFailed. Timings of each run feed this class's rolling
 * average.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using SyncLib.Database;
using SyncLib.Messaging;
using SyncLib.Replica;

namespace SyncLib.Syncing.Local.File {
    public class Deleted : SyncHandler {
        private static List<TimeSpan> _LastHandleCompletionTimes = new List<TimeSpan>();
        private static TimeSpan _AvgCompletionTime = new TimeSpan(0, 0, 1);

        public static TimeSpan GetAvgTime() {
            return _AvgCompletionTime;
        }

        public Deleted(ICompareEvent pEvent, ILocalReplica pLocal, IRemoteReplica pRemote, ILog syncLog) : base(pEvent, pLocal, pRemote, syncLog) {
        }

        protected override SyncHandleResult Handle() {
            // This check is outside the try, so a failure while asking the remote propagates
            // without logging or wrapping.
            if (!RemoteReplica.NodeExists(CompareEvent.Event.Path)) {
                SyncLog.Info(string.Format("-----> Delete remote file: file does not exist on remote, nothing to do for  {0}", CompareEvent.Event.Path));
                return SyncHandleResult.Success;
            }

            try {
                RemoteReplica.Delete(CompareEvent.Event.Path, NodeType.File);
                SyncLog.Info(string.Format("-----> Deleted remote file {0}", CompareEvent.Event.Path));
                return SyncHandleResult.Success;
            } catch (RequestMessageTimeoutException) {
                throw;
            } catch (RequestMessageException) {
                throw;
            } catch (Exception e) {
                string msg = string.Format("Deleting a remote file {0} failed", CompareEvent.Event.Path);
                SyncLog.Error(msg, e);
                throw SyncHandlerException.GetException(msg, e, CompareEvent.Event, SyncHandleResult.DeleteFailed);
            }
        }

        protected override void UpdateAvgTime(TimeSpan elapsedTime, bool finished) {
            if (finished) {
                // At most ten timings are kept; the oldest is dropped first.
                _LastHandleCompletionTimes.Add(elapsedTime);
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
