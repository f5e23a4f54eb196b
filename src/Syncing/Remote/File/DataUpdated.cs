/*
 * Brings a local file's contents up to date after a remote data change, choosing between an
 * rsync-style delta and a full copy. Handle compares the local and remote nodes and reads the SYNC
 * configuration. If delta sync applies, it computes a local signature, obtains a delta from the
 * remote replica, and either applies the delta or falls back to a whole-file update. The signature
 * cache is shared state: a signature that needs chunking is placed there before the delta request,
 * and the entry for the event path is removed when Handle exits. Run times go to a static
 * class-wide window read through GetAvgTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyncLib.Messaging;
using SyncLib.Replica;
using NomadeskLibrsync;
using NomadeskLibrsync.NomadeskFile;
using SyncLib.Database;
using log4net;
using System.IO;

namespace SyncLib.Syncing.Remote.File
{
    public class DataUpdated : SyncHandler
    {
        private static List<TimeSpan> _LastHandleCompletionTimes = new List<TimeSpan>();
        private static TimeSpan _AvgCompletionTime = TimeSpan.FromSeconds(1);

        public static TimeSpan GetAvgTime() 
            { return _AvgCompletionTime; }

        public DataUpdated(ICompareEvent pEvent, ILocalReplica pLocal, IRemoteReplica pRemote, ILog syncLog) : base(pEvent, pLocal, pRemote, syncLog)
        {
        }

        protected override SyncHandleResult Handle()
        {
            try
            {
                IFileNode localNode = LocalReplica.GetFileNode(CompareEvent.Event.Path);
                IFileNode remoteNode = RemoteReplica.GetFileNode(CompareEvent.Event.Path);
                // Equal nodes mean the local copy already matches, so nothing is transferred.
                if (localNode.Equals(remoteNode))
                {
                    SyncLog.Info(string.Format("-----> Updating local file: local and remote file node are already the same, nothing to do for {0}", CompareEvent.Event.Path));
                    return SyncHandleResult.Success;
                }

                IRSyncConfiguration config = RSyncConfigurations.Instance.GetConfig(RSyncConfigurationKeys.SYNC);

                // First decision, from path and size only: whether to attempt a delta at all;
                // otherwise the whole file is copied.
                if (config.RequiresRsync(localNode.Path, localNode.Size))
                {
                    //get file signature from local node
                    NmdFileSignature sig_local = LocalReplica.GetFileSignature(localNode.RelativePath);

                    //get file delta (based on local signature) from remote node
                    NmdFileDelta delta;
                    // When the signature needs chunking, it is placed in the shared cache and the
                    // delta is requested without it; otherwise it is passed directly.
                    if (config.NeedsChunking(sig_local))
                    {
                        NmdFileSignatureCache.Instance.AddToCache(localNode.RelativePath, sig_local);
                        delta = RemoteReplica.GetFileDelta(localNode.RelativePath);
                    }
                    else
                        delta = RemoteReplica.GetFileDelta(localNode.RelativePath, sig_local);

                    // A zero-size delta means the remote has no changes relative to the local
                    // signature, so the update ends as success.
                    if (delta.Size == 0)
                    {
                        SyncLog.Info(string.Format("-----> Update for {0} aborted no rsync changes -> return success", CompareEvent.Event.Path));
                        return SyncHandleResult.Success;
                    }

                    // Second decision, now that the delta is known: apply it, or copy the whole
                    // file when the configuration rejects rsync for this size and delta.
                    if (config.RequiresRsync(localNode.Size, delta))
                    {
                        SyncLog.Info(string.Format("-----> Updating local file data {0} rsync", CompareEvent.Event.Path));
                        LocalReplica.UpdateFileRsync(remoteNode, RemoteReplica, delta, null);
                    }
                    else
                    {
                        SyncLog.Info(string.Format("-----> Updating local file data {0}", CompareEvent.Event.Path));
                        LocalReplica.UpdateFile(remoteNode, RemoteReplica, null);
                    }
                }
                else
                {
                    SyncLog.Info(string.Format("-----> Updating local file data {0}", CompareEvent.Event.Path));
                    
                    LocalReplica.UpdateFile(remoteNode, RemoteReplica, null);
                }
                SyncLog.Info(string.Format("-----> Updated local file data {0}", CompareEvent.Event.Path));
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
                string message = string.Format("Updating data of a local file {0} failed", CompareEvent.Event.Path);
                SyncLog.Error(message, e);

                // Non-messaging failures are logged and wrapped with DataUpdatedFailed and the
                // event.
                throw SyncHandlerException.GetException(message, e, CompareEvent.Event, SyncHandleResult.DataUpdatedFailed);
            }
            finally
            {
                // Removes the cache entry under the event path on every exit, including the early
                // returns and the non-chunked path that added nothing.
                NmdFileSignatureCache.Instance.RemoveFromCache(CompareEvent.Event.Path);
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
