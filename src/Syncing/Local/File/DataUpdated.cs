/*
 * Pushes changed file contents from the local replica to the remote. Handle reads both file nodes
 * and stops when they already match. Otherwise the Read rsync configuration decides between a full
 * upload and sending only a delta built from the remote's signature of the file. Deltas that need
 * chunking are parked in the shared NmdFileDeltaCache instead of being passed directly, and the
 * finally block clears the cache entry on every exit. Request-message exceptions pass through;
 * other failures become a SyncHandlerException with DataUpdatedFailed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NomadeskLibrsync;
using NomadeskLibrsync.NomadeskFile;
using log4net;
using SyncLib.Database;
using SyncLib.Messaging;
using SyncLib.Replica;

namespace SyncLib.Syncing.Local.File {
    public class DataUpdated : SyncHandler {
        private static List<TimeSpan> _LastHandleCompletionTimes = new List<TimeSpan>();
        private static TimeSpan _AvgCompletionTime = new TimeSpan(0, 0, 1);

        public static TimeSpan GetAvgTime() {
            return _AvgCompletionTime;
        }

        public DataUpdated(ICompareEvent pEvent, ILocalReplica pLocal, IRemoteReplica pRemote, ILog syncLog) : base(pEvent, pLocal, pRemote, syncLog) {
        }

        protected override SyncHandleResult Handle() {
            try {

                var local = LocalReplica.GetFileNode(CompareEvent.Event.Path);
                var remote = RemoteReplica.GetFileNode(CompareEvent.Event.Path);

                if (local.Equals(remote)) {
                    SyncLog.Info(string.Format("-----> Updating remote file: local and remote file node are already the same, nothing to do for {0}", CompareEvent.Event.Path));
                    return SyncHandleResult.Success;
                }

                var rSyncConfiguration = RSyncConfigurations.Instance.GetConfig(RSyncConfigurationKeys.Read);

                // This first gate uses the file's path and size. Only when it passes is the
                // signature fetched from the remote and a delta computed locally; otherwise the
                // whole file is uploaded.
                if (rSyncConfiguration.RequiresRsync(local.Path, local.Size)) {
                    var signature = RemoteReplica.GetFileSignature(local.RelativePath);
                    var delta = LocalReplica.GetFileDelta(local.RelativePath, signature);

                    // A zero-size delta is treated as no changes, so the update ends with Success
                    // and nothing is sent.
                    if (delta.Size == 0) {
                        SyncLog.Info(string.Format("-----> Update for {0} aborted no rsync changes -> return success", CompareEvent.Event.Path));
                        return SyncHandleResult.Success;
                    }

                    // This second gate weighs the delta against the file size. When it fails, the
                    // delta is discarded and the full file is uploaded instead.
                    if (rSyncConfiguration.RequiresRsync(local.Size, delta)) {
                        SyncLog.Info(string.Format("-----> Updating remote file data {0} rsync", CompareEvent.Event.Path));
                        // When chunking is needed, the delta goes into the cache under the
                        // relative path and the rsync call is made without it. Otherwise the delta
                        // is passed as an argument.
                        if (rSyncConfiguration.NeedsChunking(delta)) {
                            NmdFileDeltaCache.Instance.AddToCache(local.RelativePath, delta);
                            RemoteReplica.UpdateFileRsync(local, LocalReplica);
                        } else {
                            RemoteReplica.UpdateFileRsync(local, LocalReplica, delta);
                        }
                    } else {
                        SyncLog.Info(string.Format("-----> Updating remote file data {0}", CompareEvent.Event.Path));
                        RemoteReplica.UpdateFile(local, LocalReplica);
                    }
                } else {
                    SyncLog.Info(string.Format("-----> Updating remote file data {0}", CompareEvent.Event.Path));
                    RemoteReplica.UpdateFile(local, LocalReplica);
                }
                
                SyncLog.Info(string.Format("-----> Updated remote file data {0}", CompareEvent.Event.Path));
                return SyncHandleResult.Success;
            } catch (RequestMessageTimeoutException) {
                throw;
            } catch (RequestMessageException) {
                throw;
            } catch (Exception e) {
                string msg = string.Format("Updating data of a remote file {0} failed", CompareEvent.Event.Path);
                SyncLog.Error(msg, e);
                throw SyncHandlerException.GetException(msg, e, CompareEvent.Event, SyncHandleResult.DataUpdatedFailed);
            } finally {
                // Runs after every return and exception, including the early Success exits where
                // nothing was cached. The entry is removed by the event path.
                NmdFileDeltaCache.Instance.RemoveFromCache(CompareEvent.Event.Path);
            }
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
