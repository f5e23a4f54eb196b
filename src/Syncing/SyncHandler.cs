/*
 * Runs the work for one compare event between the local and remote replicas and turns its outcome
 * into a SyncHandleResult. Run raises OnStart and calls the derived Handle while a periodic
 * progress timer runs. It maps any exception to a result through the Handle* methods, which log
 * and raise OnFailedPath except when a wrapped cancellation or disconnection is passed over
 * quietly. It then raises OnComplete with that result in every case. Elapsed time is fed to the
 * derived UpdateAvgTime in slices, under a lock shared by all handlers.
 */
using SyncLib.Messaging;
using SyncLib.Messaging.Enum;
using SyncLib.Replica;
using SyncLib.Utilities;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;

namespace SyncLib.Syncing
{
    /// <summary>
    /// Handles an event emitted by synchronizing local and remote device.
    /// </summary>
    public abstract class SyncHandler : ISyncHandler
    {
        protected const uint ELAPSED_TURNOVER_COUNT = 10;
        /// <summary>
        /// Progress timer period in milliseconds; each tick is also reported as this much elapsed
        /// time.
        /// </summary>
        protected const int TIMER_INTERVAL = 2000;

        #region Properties
        //-----------------------------------------------------------------------

        public ICompareEvent CompareEvent { get; private set; }
        public ILocalReplica LocalReplica { get; private set; }
        public IRemoteReplica RemoteReplica { get; private set; }

        protected ILog SyncLog { get; set; }

        public int HandledLoad { get; protected set; }
        /// <summary>
        /// Starts at 1, so progress reads HandledLoad out of 1 unless a derived class sets real
        /// amounts; Run sets HandledLoad to TotalLoad at the end.
        /// </summary>
        public int TotalLoad { get; protected set; } = 1;
        #endregion

        #region Fields
        //-----------------------------------------------------------------------
        private int _LastUpdateTickCount = Environment.TickCount;
        /// <summary>
        /// Static, so UpdateAvgTime calls from every handler instance and every timer thread are
        /// serialised on one lock.
        /// </summary>
        private static readonly object _AvgTimeLock = new object();
        #endregion

        #region Public methods
        //-----------------------------------------------------------------------

        public SyncHandler(ICompareEvent pEvent, ILocalReplica pLocal, IRemoteReplica pRemote, ILog syncLog)
        {
            this.CompareEvent = pEvent;
            this.LocalReplica = pLocal;
            this.RemoteReplica = pRemote;
            this.SyncLog = syncLog;
        }

        public void Run()
        {
            // Marks the start of the first unreported time slice; the timer moves this mark
            // forward on every tick.
            _LastUpdateTickCount = Environment.TickCount;
            OnStart?.Invoke(this, SyncHandleEventArgs.GetEventArgs(CompareEvent));

            SyncHandleResult result = SyncHandleResult.Unknown;

            System.Timers.Timer progressionTimer = new System.Timers.Timer(TIMER_INTERVAL);
            progressionTimer.Elapsed += TimerElapsed;
            // AutoReset keeps the timer firing every interval until it is stopped in the finally
            // block.
            progressionTimer.AutoReset = true;
            progressionTimer.Start();

            try
            {
                progressionTimer.Start();
                result = Handle();
            }
            catch (Exception ex)
            {
                // The first matching type wins, so a type must be tested before any base type it
                // derives from.
                if (ex is SyncErrorFileSystemException)
                {
                    result = HandleSyncErrorFileSystemException(ex as SyncErrorFileSystemException);
                }
                else if (ex is FileSystemException)
                {
                    result = HandleFileSystemException(ex as FileSystemException);
                }
                else if (ex is SyncHandlerException)
                {
                    result = HandleSyncHandlerException(ex as SyncHandlerException);
                }
                else if (ex is RequestMessageTimeoutException)
                {                    
                    result = HandleRequestMessageTimeoutException(ex as RequestMessageTimeoutException);
                }
                else if (ex is RequestMessageException)
                {
                    result = HandleRequestMessageException(ex as RequestMessageException);
                }
                else if (ex is System.IO.PathTooLongException)
                {
                    result = HandleSyncPathTooLongException(ex as System.IO.PathTooLongException);
                }
                else if (ex is ArgumentException)
                {
                    result = HandleArgumentException(ex as ArgumentException);
                }
                else if (ex is System.IO.FileNotFoundException)
                {
                    result = HandleFileNotFoundException(ex as System.IO.FileNotFoundException);
                }
                else if (ex is VirusException)
                {
                    result = HandleVirusException(ex as VirusException);
                }
                else
                {
                    result = HandleException(ex);
                }
            }
            finally
            {
                progressionTimer.Stop();
                progressionTimer.Dispose();

                // Reports the work as complete whether Handle succeeded or failed.
                HandledLoad = TotalLoad;
                
                // Only the time since the last tick is added here, because each tick has already
                // reported its interval. Example: a 5.3 s run gets ticks at 2 s and 4 s reporting
                // 2 s each, and this final slice reports about 1.3 s.
                TimeSpan timeSpan = TimeSpan.FromMilliseconds(Environment.TickCount - _LastUpdateTickCount);
                lock (_AvgTimeLock)
                    UpdateAvgTime(timeSpan, true);
                // Raised on success and failure alike, carrying the mapped result.
                OnComplete?.Invoke(this, SyncHandleEventArgs.GetEventArgs(CompareEvent, result));
            }            
        }

        protected abstract SyncHandleResult Handle();

        protected abstract void UpdateAvgTime(TimeSpan elapsedTime, bool finished);
        
        /// <summary>
        /// Runs on a timer thread while Handle is still working. It reports a fixed interval rather
        /// than measured time, then restarts the slice mark.
        /// </summary>
        private void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            _LastUpdateTickCount = Environment.TickCount;
            lock (_AvgTimeLock)
                UpdateAvgTime(new TimeSpan(0, 0, 0, 0, TIMER_INTERVAL), false);

            OnProgressionUpdate?.Invoke(sender, new SyncHandleProgressionArgs(HandledLoad , TotalLoad));
        }

        /// <summary>
        /// An empty list gives one second; otherwise the mean is taken in whole ticks. Example: 1 s
        /// and 2 s sum to 3 s, and dividing the ticks by 2 gives 1.5 s.
        /// </summary>
        protected TimeSpan CalculateAvgTimeSpan(List<TimeSpan> lastTimes)
        {
            if (lastTimes.Count == 0)
            {
                return new TimeSpan(0,0,1);
            }

            TimeSpan sum = TimeSpan.Zero;

            foreach (TimeSpan ts in lastTimes)
            {
                sum += ts;
            }
            
            return new TimeSpan(sum.Ticks / lastTimes.Count);
        }
 
        /// <summary>
        /// Shared failure path: logs the event path with the error and message, then raises
        /// OnFailedPath with the event and error code.
        /// </summary>
        private void HandleSyncError(SyncError error, string message)
        {
            SyncLog.Error(string.Format("Sync handler failed path: [{0}] error: [{1}] message: [{2}]",
                                     CompareEvent.Event.Path, error.ToString(), message));

            InvokeOnFailedPath(this, new SyncHandleErrorEventArgs(CompareEvent.Event, error));
        }
             
        private SyncHandleResult HandleException(Exception ex)
        {                         
            HandleSyncError(SyncError.Unknown, ex.Message);

            return SyncHandleResult.FailedPath;
        }

        private SyncHandleResult HandleSyncErrorFileSystemException(SyncErrorFileSystemException ex)
        {                        
            HandleSyncError(ex.Error, ex.Message);
            
            return SyncHandleResult.FailedPath;
        }

        private SyncHandleResult HandleFileSystemException(FileSystemException ex)
        {                        
            HandleSyncError(SyncError.Unknown, ex.Message);
            
            return SyncHandleResult.FailedPath;
        }

        /// <summary>
        /// The cause is read from the inner exception; an AggregateException is flattened and its
        /// first inner exception used. Known causes get their own mapping. Cancellation and
        /// disconnection return a result without logging or raising OnFailedPath. Anything else is
        /// logged as unknown and returns the result stored on the wrapper.
        /// </summary>
        private SyncHandleResult HandleSyncHandlerException(SyncHandlerException ex)
        {        
            if (ex.InnerException != null)
                        {
                var ie = ex.InnerException;
                
                if (ie is AggregateException)
                {
                    ie = (ie as AggregateException).Flatten().InnerException;
                }

                if (ie is RequestMessageTimeoutException)
                {
                    return HandleRequestMessageTimeoutException(ie as RequestMessageTimeoutException);
                }
                else if (ie is RequestMessageException)
                {
                    return HandleRequestMessageException(ie as RequestMessageException);
                }
                else if (ie is System.IO.PathTooLongException)
                {
                    return HandleSyncPathTooLongException(ie as System.IO.PathTooLongException);
                }
                else if (ie is ArgumentException)
                {
                    return HandleArgumentException(ie as ArgumentException);
                }
                else if (ie is System.IO.FileNotFoundException)
                {
                    return HandleFileNotFoundException(ie as System.IO.FileNotFoundException);
                }
                else if (ie is VirusException)
                {
                    return HandleVirusException(ie as VirusException);
                }
                else if (ie is SyncException)
                {
                    return HandleSyncException(ie as SyncException);
                }

                Tuple<bool, SyncHandleResult> result = IgnoreFailedPathExceptions(ie);

                if (result.Item1)
                {
                    return result.Item2;
                }
            }
                       
            HandleSyncError(SyncError.Unknown,
                string.Format("{0} result: {1}", ex.Message, ex.Result.ToString()));
            
            return ex.Result;
        }

        private SyncHandleResult HandleRequestMessageTimeoutException(RequestMessageTimeoutException ex)
        {                        
            HandleSyncError(SyncError.MessageError, string.Format("{0}", ex.Message));
            
            return SyncHandleResult.ResponseMessageError;
        }

        private SyncHandleResult HandleRequestMessageException(RequestMessageException ex)
        {                        
            HandleSyncError(SyncError.MessageError, string.Format("{0}", ex.Message));
            
            return SyncHandleResult.ResponseMessageError;
        }

        private SyncHandleResult HandleSyncPathTooLongException(System.IO.PathTooLongException ex)
        {                        
            HandleSyncError(SyncError.PathTooLong, string.Format("{0}", ex.Message));

            return SyncHandleResult.PathTooLong;
        }

        /// <summary>
        /// Any ArgumentException reaching here is reported as invalid characters in the path.
        /// </summary>
        private SyncHandleResult HandleArgumentException(ArgumentException ex)
        {                        
            HandleSyncError(SyncError.InvalidCharacters, string.Format("{0}", ex.Message));

            return SyncHandleResult.InvalidCharacters;
        }

        /// <summary>
        /// A missing file is logged with the Conflict error code but returns FileNotFound.
        /// </summary>
        private SyncHandleResult HandleFileNotFoundException(System.IO.FileNotFoundException ex)
        {                        
            HandleSyncError(SyncError.Conflict, string.Format("{0}", ex.Message));            

            return SyncHandleResult.FileNotFound;
        }

        /// <summary>
        /// A virus is logged with its own error code but returns the FileNotFound result.
        /// </summary>
        private SyncHandleResult HandleVirusException(VirusException ex)
        {        
            HandleSyncError(SyncError.Virus, string.Format("{0}", ex.Message));

            return SyncHandleResult.FileNotFound;
        }

        /// <summary>
        /// Only the VirusFound response code is singled out, mapped as in HandleVirusException;
        /// other codes are logged and returned as Unknown.
        /// </summary>
        private SyncHandleResult HandleSyncException(SyncException ex)
        {        
            switch (ex.Code)
            {
                case ResponseCode.VirusFound:
                    HandleSyncError(SyncError.Virus, string.Format("{0}", ex.Message));
                    return SyncHandleResult.FileNotFound;
                default:
                    HandleSyncError(SyncError.Unknown, string.Format("{0}", ex.Message));
                    return SyncHandleResult.Unknown;
            }
        }

        /// <summary>
        /// Item1 tells whether the exception ends the path without a failure report; Item2 is then
        /// the result to return, and Unknown otherwise.
        /// </summary>
        private Tuple<bool, SyncHandleResult> IgnoreFailedPathExceptions(Exception ex)
        {
            if (ex is AggregateException)
            {
                ex = (ex as AggregateException).Flatten().InnerException;
            }

            if (ex is SyncCancelledException)
            {
                return new Tuple<bool, SyncHandleResult>(true, SyncHandleResult.SyncCanceled);
            }
            else if (ex is ClientDisconnectedException)
            {
                return new Tuple<bool, SyncHandleResult>(true, SyncHandleResult.ClientDisconnected);
            }

            return new Tuple<bool, SyncHandleResult>(false, SyncHandleResult.Unknown);
        }

        #region Events
        //-----------------------------------------------------------------------

        public event EventHandler<SyncHandleEventArgs> OnStart;
        public event EventHandler<SyncHandleEventArgs> OnComplete;
        public event EventHandler<SyncHandleEventArgs> OnConflict;
        public event EventHandler<SyncHandleErrorEventArgs> OnFailedPath;
        public event EventHandler<SyncHandleProgressionArgs> OnProgressionUpdate;

        /// <summary>
        /// These helpers let derived handlers raise events they cannot invoke directly; OnConflict
        /// is raised only through InvokeOnConflict.
        /// </summary>
        protected void InvokeOnStart(object o, SyncHandleEventArgs e)
        {
            if(OnStart!=null)
                OnStart(o, e);
        }

        protected void InvokeOnComplete(object o, SyncHandleEventArgs e)
        {
            if (OnComplete != null)
                OnComplete(o, e);
        }

        protected void InvokeOnConflict(object o, SyncHandleEventArgs e)
        {
            if (OnConflict != null)
                OnConflict(o, e);
        }

        protected void InvokeOnFailedPath(object o, SyncHandleErrorEventArgs e)
        {
            if (OnFailedPath != null)
                OnFailedPath(o, e);
        }
        #endregion

        public long GetTime()
        {
            return 0;
        }


        #endregion
    }
}
