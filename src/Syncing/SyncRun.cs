/*
 * Drives one sync between a local replica and the server. First both sides must allow a sync.
 * Compare then chooses FullSync or PathSync and builds, conflict-handles and sorts the compare
 * events. Execute runs the handlers and clears both sides' events. Once the server has allowed the
 * sync, the run is registered with SyncManager and a SyncReport is attempted in the finally block
 * even after a failure. The counts of failed paths and conflicts gathered along the way decide the
 * final SyncResult.
 */
using System;
using System.Collections.Generic;
using log4net;
using SyncLib.Ioc;
using SyncLib.Messaging;
using SyncLib.Replica;
using SyncLib.Utilities;
using Unity.Resolution;

namespace SyncLib.Syncing
{
    /// <summary>
    /// One sync of a local replica with its workspace on the server at the other end of the client:
    /// request, compare, solve conflicts, sort, run the handlers both ways, clear the events and report.
    /// </summary>
    public class SyncRun
    {
        private readonly ILocalReplica _LocalReplica;
        private readonly ISyncClient _Client;
        private readonly ILog _SyncLog;

        public SyncType SyncType { get; private set; } = SyncType.PathSync;

        public int FailedPaths { get; private set; }

        public int Conflicts { get; private set; }

        public SyncRun(ILocalReplica pLocalReplica, ISyncClient pClient)
        {
            _LocalReplica = pLocalReplica;
            _Client = pClient;
            // The sync log comes from the archive data factory, resolved with the workspace name
            // as its "nmsa" parameter.
            _SyncLog = SynclibContainer.Get().Resolve<IArchiveDataFactory>(new ParameterOverrides { { "nmsa", pLocalReplica.WorkspaceName } }).GetLog();
        }

        public SyncResult Run()
        {
            // The timers use the local replica's DbInfo, so the SyncDstamp that GetNewEvents
            // receives from the server is kept with the local side.
            var remote = new MessagingReplica(_Client, _LocalReplica.WorkspaceName, new SyncTimerComponent(_SyncLog, _LocalReplica.DbInfo));
            var localRequest = _LocalReplica.SyncRequest();
            // A local refusal returns before the server is asked.
            if (!localRequest.Item1)
            {
                _SyncLog.Error("Sync not allowed by the local replica: " + localRequest.Item2);
                return SyncResult.SyncNotAllowedByLocal;
            }
            Tuple<bool, string> remoteRequest;
            try
            {
                remoteRequest = remote.SyncRequest();
            }
            catch (Exception e)
            {
                _SyncLog.Error("Sync request failed", e);
                return SyncResult.NoConnection;
            }
            if (!remoteRequest.Item1)
            {
                _SyncLog.Error("Sync not allowed by the server: " + remoteRequest.Item2);
                // SyncFolder answers this result by waiting SettleTime and asking for another
                // sync.
                return SyncResult.SyncNotAllowedByRemote;
            }

            var sync = new Sync(remoteRequest.Item2, _Client, _LocalReplica, remote);
            SyncManager.Add(sync);
            // The result is preset because the finally block reads it whatever path the try takes.
            SyncResult result = SyncResult.FatalError;
            try
            {
                result = Compare(remote, out List<ICompareEvent> events);
                if (result == SyncResult.Success)
                    result = Execute(remote, events);
            }
            catch (Exception e)
            {
                _SyncLog.Error("Sync failed", e);
                result = SyncResult.FatalError;
            }
            finally
            {
                try
                {
                    // The report counts as successful for every result except FatalError and
                    // ComparisonFailed, so PathsFailed and PathsSkipped are still reported as
                    // successful.
                    remote.SyncReport(result != SyncResult.FatalError && result != SyncResult.ComparisonFailed, result, SyncType);
                }
                catch (Exception e)
                {
                    _SyncLog.Error("Sync report failed", e);
                    // A failed report turns Success into SyncReportFailed and leaves any other
                    // result as it was.
                    result = result == SyncResult.Success ? SyncResult.SyncReportFailed : result;
                }
                // The sync is removed from SyncManager even when the report throws.
                SyncManager.Remove(sync);
            }
            _SyncLog.Info($"Sync of {_LocalReplica.WorkspaceName} ended: {result} ({SyncType}, {FailedPaths} failed, {Conflicts} conflicts)");
            return result;
        }

        private SyncResult Compare(MessagingReplica pRemote, out List<ICompareEvent> pEvents)
        {
            pEvents = null;
            var local = _LocalReplica.FullSyncRequired();
            var remote = pRemote.FullSyncRequired();
            // If either side needs a full sync, the whole run becomes a FullSync.
            SyncType = local.Item1 || remote.Item1 ? SyncType.FullSync : SyncType.PathSync;
            _SyncLog.Info($"Starting {SyncType} of {_LocalReplica.WorkspaceName} {local.Item2} {remote.Item2}");
            // The full-sync stamp is set when the comparison starts, not when the sync ends.
            if (SyncType == SyncType.FullSync)
                _LocalReplica.SyncTimers.FullsyncDstamp = DateTime.Now;
            var comparer = new ReplicaComparer(_LocalReplica, pRemote) { SyncLog = _SyncLog };
            try
            {
                // Result wraps a failure in an AggregateException, which the catch turns into
                // ComparisonFailed.
                pEvents = comparer.GetSyncEvents(SyncType).Result;
            }
            catch (Exception e)
            {
                _SyncLog.Error("Comparing the replicas failed", e);
                return SyncResult.ComparisonFailed;
            }
            // Conflicts found while comparing are counted here, and the executor later adds its
            // own.
            var conflicts = comparer.HandleConflicts(pEvents, true);
            Conflicts += conflicts.Count;
            // Sorting happens after conflicts are handled, so the executor receives the events in
            // sorted order.
            pEvents = comparer.SortEvents(pEvents);
            return SyncResult.Success;
        }

        private SyncResult Execute(MessagingReplica pRemote, List<ICompareEvent> pEvents)
        {
            var executor = new EventHandlerExecutor(_LocalReplica, pRemote)
            {
                SyncHandlerFactory = SyncHandlerFactory.Instance,
                SyncHandleActionFactory = SyncHandleActionFactory.Instance,
                SyncLog = _SyncLog
            };
            executor.OnStart += (o, e) => _SyncLog.Debug("Handling " + e.Event.Event.Path);
            executor.OnComplete += (o, e) => _SyncLog.Debug($"Handled {e.Event.Event.Path}: {e.Code}");
            executor.OnConflict += (o, e) => Conflicts++;
            executor.OnFailedPath += (o, e) => FailedPaths++;
            executor.OnProgressUpdate += (o, e) => _SyncLog.Debug($"Progress {e.Progression}%, {e.Eta} left");
            executor.AddEvents(pEvents);
            executor.Execute();
            // Both sides' events are cleared after Execute, even when some paths failed.
            _LocalReplica.ClearEvents();
            pRemote.ClearEvents();
            // Failed paths take precedence over conflicts. For example, 2 failed paths and 3
            // conflicts give PathsFailed, while 0 failed paths and 1 conflict give PathsSkipped.
            if (FailedPaths > 0)
                return SyncResult.PathsFailed;
            return Conflicts > 0 ? SyncResult.PathsSkipped : SyncResult.Success;
        }
    }
}
