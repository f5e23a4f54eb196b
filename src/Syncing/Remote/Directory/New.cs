/*
 * Creates a directory in the local replica for one that appeared on the remote. When the path is
 * absent locally, the remote directory node is fetched and added. When it is present, equal nodes
 * end in Success, a forced event adds the remote node over the local one, and an unforced event
 * raises the conflict event and returns ConflictRemoteNewDirectoryAlreadyExists. Request-message
 * exceptions pass through; other failures are logged and wrapped with NewFailed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using SyncLib.Database;
using SyncLib.Messaging;
using SyncLib.Replica;

namespace SyncLib.Syncing.Remote.Directory {
    public class New : SyncHandler {
        private static List<TimeSpan> _LastHandleCompletionTimes = new List<TimeSpan>();
        private static TimeSpan _AvgCompletionTime = new TimeSpan(0, 0, 1);

        public static TimeSpan GetAvgTime() {
            return _AvgCompletionTime;
        }

        public New(ICompareEvent pEvent, ILocalReplica pLocal, IRemoteReplica pRemote, ILog syncLog) : base(pEvent, pLocal, pRemote, syncLog) {
        }

        protected override SyncHandleResult Handle() {
            // In this branch only the add call sits inside a try, so the node reads and the
            // equality check throw straight to the caller without logging or wrapping.
            if (LocalReplica.NodeExists(CompareEvent.Event.Path)) {
                var local = LocalReplica.GetDirectoryNode(CompareEvent.Event.Path);
                var remote = RemoteReplica.GetDirectoryNode(CompareEvent.Event.Path);

                if (local.Equals(remote)) {
                    SyncLog.Info(string.Format("-----> Creating local directory: local and remote directory node are already the same, nothing to do for {0}", CompareEvent.Event.Path));
                    return SyncHandleResult.Success;
                }

                // Without Force, an existing local directory that differs is left alone. The
                // conflict event receives the compare event, and the caller gets a conflict code
                // rather than Success.
                if (!CompareEvent.Force) {
                    InvokeOnConflict(this, SyncHandleEventArgs.GetEventArgs(CompareEvent));
                    SyncLog.Info(string.Format("Conflict creating a local directory:{0} already exists{1}Creating conflict handler", CompareEvent.Event.Path, Environment.NewLine));
                    return SyncHandleResult.ConflictRemoteNewDirectoryAlreadyExists;
                } else {
                    try {
                        // With Force, AddDirectory is called with the remote node even though the
                        // path already exists locally.
                        LocalReplica.AddDirectory(remote);
                        SyncLog.Info(string.Format("-----> Created local directory {0}", CompareEvent.Event.Path));
                        return SyncHandleResult.Success;
                    } catch (RequestMessageTimeoutException) {
                        throw;
                    } catch (RequestMessageException) {
                        throw;
                    } catch (Exception e) {
                        var msg = string.Format("Creating a local directory {0} failed", CompareEvent.Event.Path);
                        SyncLog.Error(msg, e);
                        throw SyncHandlerException.GetException(msg, e, CompareEvent.Event, SyncHandleResult.NewFailed);
                    }
                }
            } else {
                try {
                    // Unlike the branch above, the remote read is inside the try, so its failures
                    // are wrapped with NewFailed too.
                    var remote = RemoteReplica.GetDirectoryNode(CompareEvent.Event.Path);
                    LocalReplica.AddDirectory(remote);
                    SyncLog.Info(string.Format("-----> Created local directory {0}", CompareEvent.Event.Path));
                    return SyncHandleResult.Success;
                } catch (RequestMessageTimeoutException) {
                    throw;
                } catch (RequestMessageException) {
                    throw;
                } catch (Exception e) {
                    var msg = string.Format("Creating a local directory {0} failed", CompareEvent.Event.Path);
                    SyncLog.Error(msg, e);
                    throw SyncHandlerException.GetException(msg, e, CompareEvent.Event, SyncHandleResult.NewFailed);
                }
            }
        }

        /// <summary>
        /// Keeps the newest ten finished timings. Unfinished calls extend the newest entry instead
        /// of adding a new one.
        /// </summary>
        protected override void UpdateAvgTime(TimeSpan elapsedTime, bool finished) {
            if (finished) {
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
