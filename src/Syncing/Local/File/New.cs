/*
 * Creates a local file on the remote replica and reports progress while uploading. The constructor
 * sizes the job from the local file, and Handle passes UpdateLoad to AddFile as a callback that
 * raises HandledLoad. If the remote already has the path, matching nodes end in Success, a forced
 * event uploads anyway with AddFile, and an unforced one raises the conflict event and returns
 * ConflictRemoteNewFileAlreadyExists. Apart from request-message exceptions, failures are logged
 * and wrapped with NewFailed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using log4net;
using SyncLib.Database;
using SyncLib.Messaging;
using SyncLib.Replica;

namespace SyncLib.Syncing.Local.File {
    public class New : SyncHandler {
        private static List<TimeSpan> _LastHandleCompletionTimes = new List<TimeSpan>();
        private static TimeSpan _AvgCompletionTime = new TimeSpan(0, 0, 1);

        public static TimeSpan GetAvgTime() {
            return _AvgCompletionTime;
        }

        public New(ICompareEvent pEvent, ILocalReplica pLocal, IRemoteReplica pRemote, ILog syncLog) : base(pEvent, pLocal, pRemote, syncLog) {
            try {
                long size = LocalReplica.GetFileNode(CompareEvent.Event.Path).Size;
                // The load is one unit per started 10,000 bytes, rounded up: a 25,000-byte file
                // gives 3, a 10,000-byte file gives 1 and an empty file gives 0. The decimal cast
                // keeps the fraction so that Ceiling can round it up.
                TotalLoad = (int) Math.Ceiling(size/(decimal) 10000);
            } catch (Exception) {
                SyncLog.Debug("Getting local file size failed weight is left to 1");
            }
        }

        protected override SyncHandleResult Handle() {
            try {
                if (RemoteReplica.NodeExists(CompareEvent.Event.Path)) {
                    var local = LocalReplica.GetFileNode(CompareEvent.Event.Path);
                    var remote = RemoteReplica.GetFileNode(CompareEvent.Event.Path);

                    if (local.Equals(remote)) {
                        SyncLog.Info(string.Format("-----> Creating remote file: local and remote file node are already the same, nothing to do for {0}", CompareEvent.Event.Path));
                        return SyncHandleResult.Success;
                    }

                    // Without Force, an existing remote file that differs is not overwritten.
                    // Subscribers to the conflict event receive the compare event, and the caller
                    // gets a conflict result instead of Success.
                    if (!CompareEvent.Force) {
                        InvokeOnConflict(this, SyncHandleEventArgs.GetEventArgs(CompareEvent));
                        SyncLog.Info(string.Format("Conflict! Creating a remote file: {0} already exists{1}Creating conflict handler", CompareEvent.Event.Path, Environment.NewLine));
                        return SyncHandleResult.ConflictRemoteNewFileAlreadyExists;
                    } else {
                        SyncLog.Info(string.Format("-----> Creating remote file {0}", CompareEvent.Event.Path));
                        RemoteReplica.AddFile(local, LocalReplica, UpdateLoad);
                        SyncLog.Info(string.Format("-----> Created remote file {0}", CompareEvent.Event.Path));
                        return SyncHandleResult.Success;
                    }
                } else {
                    SyncLog.Info(string.Format("-----> Creating remote file {0}", CompareEvent.Event.Path));
                    var local = LocalReplica.GetFileNode(CompareEvent.Event.Path);
                    RemoteReplica.AddFile(local, LocalReplica, UpdateLoad);
                    SyncLog.Info(string.Format("-----> Created remote file {0}", CompareEvent.Event.Path));
                    return SyncHandleResult.Success;
                }
            } catch (RequestMessageTimeoutException) {
                throw;
            } catch (RequestMessageException) {
                throw;
            } catch (Exception e) {
                string msg = string.Format("Creating a remote file {0} failed", CompareEvent.Event.Path);
                SyncLog.Error(msg, e);
                throw SyncHandlerException.GetException(msg, e, CompareEvent.Event, SyncHandleResult.NewFailed);
            }
        }

        /// <summary>
        /// Passed to AddFile as the progress callback; each invocation adds one to HandledLoad.
        /// </summary>
        private void UpdateLoad() {
            HandledLoad++;
        }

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
