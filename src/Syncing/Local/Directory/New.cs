/*
 * Pushes a locally created directory to the remote replica, as a handler the sync framework drives
 * through Handle and UpdateAvgTime. Handle first checks whether the remote side already has a node
 * at the event's path, and then either skips, raises a conflict or adds the local directory node
 * remotely. UpdateAvgTime keeps a rolling window of recent completion times in static fields
 * shared by every instance of this class, and GetAvgTime reports the value derived from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using SyncLib.Database;
using SyncLib.Messaging;
using SyncLib.Replica;
using SyncLib.Syncing;

namespace SyncLib.Syncing.Local.Directory
{
    public class New : SyncHandler
    {
        /// <summary>
        /// Holds at most ten samples, and the last entry may still be growing while a handle is
        /// unfinished.
        /// </summary>
        private static List<TimeSpan> _LastHandleCompletionTimes = new List<TimeSpan>();
        /// <summary>
        /// Starts at one second so GetAvgTime has a value before any handle has been timed.
        /// </summary>
        private static TimeSpan _AvgCompletionTime = new TimeSpan(0, 0, 1);

        public static TimeSpan GetAvgTime()
        {
            return _AvgCompletionTime;
        }

        public New(ICompareEvent pEvent, ILocalReplica pLocal, IRemoteReplica pRemote, ILog syncLog) : base(pEvent, pLocal, pRemote, syncLog)
        {
        }

        protected override SyncHandleResult Handle()
        {
            if (RemoteReplica.NodeExists(CompareEvent.Event.Path))
            {
                IDirectoryNode localDirNode = LocalReplica.GetDirectoryNode(CompareEvent.Event.Path);
                IDirectoryNode remoteDirNode = RemoteReplica.GetDirectoryNode(CompareEvent.Event.Path);
                if (localDirNode.Equals(remoteDirNode))
                {
                    SyncLog.Info($"-----> Creating remote directory: local and remote directory node are already the same, nothing to do for {CompareEvent.Event.Path}");
                    return SyncHandleResult.Success;
                }
                
                // Without Force, an existing but different remote directory is reported as a
                // conflict and left untouched; with Force, the local node is added over it.
                if(!CompareEvent.Force)
                {
                    InvokeOnConflict(this, SyncHandleEventArgs.GetEventArgs(CompareEvent));
                    SyncLog.Info($"Conflict creating a remote directory:{CompareEvent.Event.Path} already exists{Environment.NewLine}Creating conflict handler");
                    return SyncHandleResult.ConflictRemoteNewDirectoryAlreadyExists;
                }
                
                // Messaging exceptions propagate unchanged, and any other failure is logged and
                // wrapped as a SyncHandlerException carrying NewFailed.
                try
                {
                    RemoteReplica.AddDirectory(localDirNode);
                    SyncLog.Info($"-----> Created remote directory {CompareEvent.Event.Path}");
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
                    string errMsg = $"Creating a remote directory {CompareEvent.Event.Path} failed";
                    SyncLog.Error(errMsg, e);
                    throw SyncHandlerException.GetException(errMsg, e, CompareEvent.Event,
                        SyncHandleResult.NewFailed);
                }
            }
            else
            {
                try
                {
                    IDirectoryNode localDirNode = LocalReplica.GetDirectoryNode(CompareEvent.Event.Path);
                    RemoteReplica.AddDirectory(localDirNode);
                    SyncLog.Info($"-----> Created remote directory {CompareEvent.Event.Path}");
                }
                catch (RequestMessageTimeoutException)
                {
                    throw;
                }
                catch (RequestMessageException)
                {
                    throw;
                }
                catch (FileSystemException)
                {
                    // Unlike the branch above, a FileSystemException here also passes through
                    // unwrapped.
                    throw;
                }
                catch (Exception e)
                {
                    string errMsg = $"Creating a remote directory {CompareEvent.Event.Path} failed";
                    SyncLog.Error(errMsg, e);
                    throw SyncHandlerException.GetException(errMsg, e, CompareEvent.Event,
                        SyncHandleResult.NewFailed);
                }
            }
            return SyncHandleResult.Success;
        }
        
        protected override void UpdateAvgTime(TimeSpan elapsedTime, bool finished)
        {
            // A finished handle appends a new sample and drops the oldest once the list exceeds
            // ten.
            if (finished)
            {
                _LastHandleCompletionTimes.Add(elapsedTime);
                if (_LastHandleCompletionTimes.Count() > 10)
                {
                    _LastHandleCompletionTimes.RemoveAt(0);
                }
            }
            else
            {
                // An unfinished handle adds its elapsed time to the newest sample instead: [2s]
                // plus an unfinished 3s gives [5s], and a later finished 1s gives [5s, 1s].
                if (_LastHandleCompletionTimes.Count() == 0)
                {
                    _LastHandleCompletionTimes.Add(elapsedTime);
                }
                else
                {
                    _LastHandleCompletionTimes[_LastHandleCompletionTimes.Count - 1] = _LastHandleCompletionTimes.Last().Add(elapsedTime);
                }
            }
            
            // Recomputed after every call from the whole window.
            _AvgCompletionTime = CalculateAvgTimeSpan(_LastHandleCompletionTimes);
        }
    }
}
