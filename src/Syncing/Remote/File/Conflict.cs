/*
 * Handler chosen for a remote file event flagged as a conflict; Handle throws
 * NotSupportedException on each call. Timing state lives in static fields, so every instance of
 * this class adds to and reads from the same window of up to ten run times, whose computed figure
 * GetAvgTime returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyncLib.Database;
using SyncLib.Replica;
using log4net;

namespace SyncLib.Syncing.Remote.File
{
    public class Conflict : SyncHandler
    {
        private static List<TimeSpan> _LastHandleCompletionTimes = new List<TimeSpan>();
        private static TimeSpan _AvgCompletionTime = TimeSpan.FromSeconds(1);

        public static TimeSpan GetAvgTime()
            { return _AvgCompletionTime; }

        public Conflict(ICompareEvent pEvent, ILocalReplica pLocal, IRemoteReplica pRemote, ILog syncLog) : base(pEvent, pLocal, pRemote, syncLog)
        {
        }

        protected override SyncHandleResult Handle()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Finished runs append a new entry; an unfinished report is instead added onto the newest
        /// entry already there, so 4 s plus 1 s becomes 5 s.
        /// </summary>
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
