/*
 * Turns compare events into sync handlers through factories and runs them. It can run them one at
 * a time from a queue or all at once as actions on parallel tasks, passing each handler's events
 * on through its own. AddEvents builds a handler for each event, queues it, wraps it in an action
 * and relinks the whole action list, so both factories must be set before AddEvents is called.
 * Progress is counted in load units: a run sums the total from the queued handlers, and load is
 * added as handlers complete. The ETA multiplies the pending handler count of each type by that
 * type's average time. When a handler fails, full progress and a Failed completion are reported
 * and the exception is rethrown.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SyncLib.Replica;
using SyncLib.Utilities;

namespace SyncLib.Syncing
{
    public class EventHandlerExecutor
    {
        /// <summary>
        /// Handlers in creation order. Execute dequeues from it, but the parallel path only reads
        /// it for the load sum and clears it at the end.
        /// </summary>
        private Queue<ISyncHandler> _SyncHandlers = new Queue<ISyncHandler>();
        public Queue<ISyncHandler> SyncHandlers { get { return _SyncHandlers; } }

        /// <summary>
        /// Holds one action per handler for which the action factory returned non-null. The
        /// property returns whichever list the linker returned last.
        /// </summary>
        private List<ISyncHandleAction> _SyncHandlersActions = new List<ISyncHandleAction>();
        public List<ISyncHandleAction> SyncHandlersActions { get { return _SyncHandlersActions; } }

        /// <summary>
        /// Its token goes to every created action. Execute checks it between handlers, and
        /// Task.WaitAll observes it in the parallel path.
        /// </summary>
        private CancellationTokenSource _CancellationSource = new CancellationTokenSource();
        private bool _Executing;
        private ILocalReplica _localReplica;
        private IRemoteReplica _remoteReplica;

        /// <summary>
        /// Pending handlers per concrete handler type. The count rises on creation and falls on
        /// completion, and it is multiplied by that type's average time to get the ETA.
        /// </summary>
        private Dictionary<Type, int> _HandlerTypeCounts = new Dictionary<Type, int>();

        /// <summary>
        /// Recomputed from the queued handlers at the start of each run.
        /// </summary>
        private int _TotalLoad;
        public ISyncHandlerFactory SyncHandlerFactory { get; set; }
        public ISyncHandleActionFactory SyncHandleActionFactory { get; set; }
        /// <summary>
        /// Updated with Interlocked because completions can arrive from parallel tasks.
        /// </summary>
        private int _CompletedLoad;
        public event EventHandler<SyncHandleEventArgs> OnStart;
        public event EventHandler<SyncHandleEventArgs> OnComplete;
        public event EventHandler<SyncHandleEventArgs> OnConflict;
        public event EventHandler<SyncHandleErrorEventArgs> OnFailedPath;
        public event EventHandler<EtaAndProgressionArgs> OnProgressUpdate;

        public log4net.ILog SyncLog = null;

        public int Count
        {
            get { return _SyncHandlers.Count; }
        }

        public EventHandlerExecutor(ILocalReplica local, IRemoteReplica remote)
        {
            _CancellationSource = new CancellationTokenSource();
            _localReplica = local;
            _remoteReplica = remote;
        }

        /// <summary>
        /// Uses the caller's source, so cancelling it stops the sequential loop before the next
        /// handler and ends the parallel wait.
        /// </summary>
        public EventHandlerExecutor(ILocalReplica local, IRemoteReplica remote, CancellationTokenSource cancellationSource)
        {
            _CancellationSource = cancellationSource;
            _localReplica = local;
            _remoteReplica = remote;
        }

        /// <summary>
        /// Can be called repeatedly; each call adds to what is already queued and relinks every
        /// action gathered so far.
        /// </summary>
        public void AddEvents(List<ICompareEvent> events)
        {
            ConstructHandlers(events);
        }

        /// <summary>
        /// When the factory returns null, the event gets no handler; it is logged and reported
        /// through OnFailedPath with SyncError.Unknown.
        /// </summary>
        private void ConstructHandlers(List<ICompareEvent> events)
        {
            events.ForEach(@event =>
            {
                ISyncHandler handler = SyncHandlerFactory.CreateHandler(@event, _localReplica, _remoteReplica, SyncLog);
                if (handler != null)
                {
                    AddHandlerToCorrectList(handler, @event);

                    // Counted by runtime type, so the ETA lookup later works on the concrete
                    // handler class.
                    Type type = handler.GetType();
                    if (_HandlerTypeCounts.ContainsKey(type))
                    {
                        _HandlerTypeCounts[type]++;
                    }
                    else
                    {
                        _HandlerTypeCounts.Add(type, 1);
                    }
                }
                else
                {
                    SyncLog?.Error($"Failed to create a handler for event {@event.Event.GetObjectState()}");
                    OnFailedPath?.Invoke(this, new SyncHandleErrorEventArgs(@event.Event, SyncError.Unknown));
                }
            });

            // Add the previous and next sync action handlers to the right handler.
            LinkSyncActionHandlers();
            SyncLog?.Info($"{_SyncHandlers.Count} handler(s) created");
        }

        private void AddHandlerToCorrectList(ISyncHandler handler, ICompareEvent compareEvent)
        {
            // This exception escapes ForEach and AddEvents, so handlers added earlier in the same
            // call stay queued but their actions are not relinked.
            if (compareEvent.Event.GetSyncType() == SyncPathType.FailedPath)
            {
                throw new ArgumentException($"Sync type from event {compareEvent.Event.Path} is Failed Path");
            }

            // The handler is queued before its action is created, so it still runs under Execute
            // even when no action is made, but ExecuteAsync skips it.
            _SyncHandlers.Enqueue(handler);
            AddCallbacksToActions(handler);

            ISyncHandleAction action = SyncHandleActionFactory.CreateAction(handler, _CancellationSource.Token);
            if (action != null)
            {
                _SyncHandlersActions.Add(action);
            }
            else
            {
                SyncLog?.Error($"Failed to create action handler from {handler.CompareEvent.Event.Path}");
            }
        }

        /// <summary>
        /// The linker receives the full list, including actions linked by earlier AddEvents calls.
        /// </summary>
        private void LinkSyncActionHandlers()
        {
            // Link actions
            _SyncHandlersActions = SyncHandlerActionLinker.LinkActions(_SyncHandlersActions);
        }

        private void AddCallbacksToActions(ISyncHandler handler)
        {
            // The original sender is passed through, so subscribers see the handler rather than
            // this executor.
            handler.OnStart += (o, e) => { OnStart?.Invoke(o, e); };
            handler.OnConflict += (o, e) => { OnConflict?.Invoke(o, e); };
            handler.OnFailedPath += (o, e) => { OnFailedPath?.Invoke(o, e); };
            handler.OnComplete += (o, e) =>
            {
                // Example: 30 units completed and a finishing handler of 20 gives 50 of a total of
                // 100, which reports 50%.
                Interlocked.Add(ref _CompletedLoad, handler.TotalLoad);
                // Decrementing removes this handler's average time from the remaining ETA; the
                // lock serialises completions from parallel tasks.
                lock (_HandlerTypeCounts)
                    _HandlerTypeCounts[handler.GetType()]--;
                OnProgressionUpdated(o, new SyncHandleProgressionArgs(_CompletedLoad, _TotalLoad));
                OnComplete?.Invoke(o, e);
            };
            handler.OnProgressionUpdate += (o, e) =>
            {
                // Adds the running handler's partial load to the finished load; for example, 50
                // completed plus 5 handled gives 55.
                int sharedProgress = (_CompletedLoad + handler.HandledLoad);
                OnProgressionUpdated(o, new SyncHandleProgressionArgs(e, sharedProgress, _TotalLoad));
            };
        }

        /// <summary>
        /// Leaves _HandlerTypeCounts and the event subscriptions on the handlers untouched.
        /// </summary>
        private void ClearAllHandlers()
        {
            _SyncHandlers.Clear();
            _SyncHandlersActions.Clear();
        }

        /// <summary>
        /// Execute all synchronizationHandlers
        /// </summary>
        public void Execute()
        {
            // Guards against re-entry with a plain flag; a second call only logs and returns.
            if (_Executing == true)
            {
                SyncLog?.Info("handlers already executing, please wait...");
                return;
            }

            SyncLog?.Info("Start executing handlers...");
            _Executing = true;

            ExecuteHandlers();

            _Executing = false;

            SyncLog?.Info("All handlers executed...");
        }

        /// <summary>
        /// Cancellation is checked only between handlers. A cancelled run still reaches
        /// ClearAllHandlers and drops the rest, while a thrown exception leaves the remaining
        /// handlers queued.
        /// </summary>
        private void ExecuteHandlers()
        {
            _TotalLoad = GetTotalSyncHandlerLoad();
            _CompletedLoad = 0;

            OnProgressionUpdated(this, new SyncHandleProgressionArgs(_CompletedLoad, _TotalLoad));
            while (Count > 0 && !_CancellationSource.IsCancellationRequested)
            {
                ISyncHandler handler;
                lock (_SyncHandlers)
                {
                    handler = _SyncHandlers.Dequeue();
                }

                try
                {
                    SyncLog?.Debug($"Run handler [{handler.GetType().FullName}]");
                    handler.Run();
                    SyncLog?.Debug($"handler [{handler.GetType().FullName}] completed");
                }
                catch (Exception ex)
                {
                    // Resetting the flag before rethrowing lets a later Execute call run instead
                    // of returning early.
                    _Executing = false;
                    // A LocalChange event is labelled a server-side failure; any other sync type
                    // is labelled client.
                    var side = handler.CompareEvent.Event.GetSyncType() == SyncPathType.LocalChange ? "server" : "client";
                    SyncLog?.Error($"Failed processing {side} event '{handler.CompareEvent.Event.GetObjectState()}'", ex);

                    // Reports 100% so listeners can close their progress display even though the
                    // run stopped.
                    OnProgressionUpdated(this, new SyncHandleProgressionArgs(_TotalLoad, _TotalLoad));
                    OnComplete?.Invoke(this, SyncHandleEventArgs.GetEventArgs(handler.CompareEvent, SyncHandleResult.Failed));
                    throw;
                }
            }

            ClearAllHandlers();
        }

        /// <summary>
        /// Execute all synchronizationHandlers asynchronously
        /// </summary>
        public void ExecuteAsync()
        {
            if (_Executing == true)
            {
                SyncLog?.Info("handlers already executing, please wait...");
                return;
            }

            SyncLog?.Info("Start executing handlers...");
            _Executing = true;
            try
            {
                // The catch resets the flag on any failure, including the aggregate or
                // cancellation exception from Task.WaitAll.
                ExecuteHandlersParallel();
            }
            catch (Exception)
            {
                _Executing = false;
                throw;
            }
            _Executing = false;

            SyncLog?.Info("All handlers executed...");
        }

        /// <summary>
        /// Starts every action at once on the thread pool. WaitAll waits for all of them and throws
        /// an AggregateException if any failed. If the token is cancelled it throws
        /// OperationCanceledException, and in both cases ClearAllHandlers is skipped.
        /// </summary>
        private void ExecuteHandlersParallel()
        {
            _TotalLoad = GetTotalSyncHandlerLoad();
            _CompletedLoad = 0;

            OnProgressionUpdated(this, new SyncHandleProgressionArgs(_CompletedLoad, _TotalLoad));

            Task.WaitAll(_SyncHandlersActions.Select(action => Task.Run(async () =>
                {
                    var handler = action.Handler;
                    try
                    {
                        SyncLog?.Debug($"Run handler [{handler.GetType().FullName}]");
                        await action.Execute();
                        SyncLog?.Debug($"handler [{handler.GetType().FullName}] completed");
                    }
                    catch (Exception ex)
                    {
                        _Executing = false;
                        var side = handler.CompareEvent.Event.GetSyncType() == SyncPathType.LocalChange ? "server" : "client";
                        SyncLog?.Error($"Failed processing {side} event '{handler.CompareEvent.Event.GetObjectState()}'", ex);

                        OnProgressionUpdated(this, new SyncHandleProgressionArgs(_TotalLoad, _TotalLoad));
                        OnComplete?.Invoke(this, SyncHandleEventArgs.GetEventArgs(handler.CompareEvent, SyncHandleResult.Failed));
                        throw;
                    }
                })
                )
                .ToArray(),
                _CancellationSource.Token
            );

            ClearAllHandlers();
            SyncLog?.Error("All tasks finished");
        }

        /// <summary>
        /// Reads the queue without dequeuing, so it must run before Execute starts removing
        /// handlers.
        /// </summary>
        private int GetTotalSyncHandlerLoad()
        {
            int totalHandlerLoad = 0;
            foreach (ISyncHandler handler in _SyncHandlers)
            {
                totalHandlerLoad += handler.TotalLoad;
            }

            return totalHandlerLoad;
        }

        private void OnProgressionUpdated(object sender, SyncHandleProgressionArgs e)
        {
            // Example: 50 completed of 200 gives 0.25 × 100, which rounds to 25.
            byte percentageHandledLoad = (byte)(Math.Round((double)e.CompletedHandlers / e.TotalHandlers * 100));
            long remainingTicks = 0;

            TimeSpan ETA;

            //calculate ETA
            foreach (Type type in _HandlerTypeCounts.Keys)
            {
                // For example, 3 pending handlers of a type averaging 2 seconds add 6 seconds to
                // the ETA.
                var avgTime = InvokeGetAvgFromType(type);
                remainingTicks += (avgTime.Ticks * _HandlerTypeCounts[type]);
            }

            ETA = new TimeSpan(remainingTicks);
            ETA = ETA.RoundSeconds(0); //round data
            OnProgressUpdate?.Invoke(this, new EtaAndProgressionArgs(percentageHandledLoad, ETA));
        }

        /// <summary>
        /// Calls a public static parameterless GetAvgTime on SyncHandler subtypes through
        /// reflection. A missing method makes the cast of null throw, and other types throw on
        /// purpose; both are caught and fall back to one second.
        /// </summary>
        private TimeSpan InvokeGetAvgFromType(Type type)
        {
            try
            {
                if (typeof(SyncHandler).IsAssignableFrom(type))
                {
                    return (TimeSpan)type.GetMethod("GetAvgTime")?.Invoke(null, null); //invoke static function
                }
                else
                {
                    throw new InvalidOperationException();
                }
            }
            catch (Exception ex)
            {
                SyncLog?.Info($"Could not call GetAvgTime from type: {type.ToString()}, returning time span of one second", ex);
                return new TimeSpan(0, 0, 1);
            }
        }
    }
}
