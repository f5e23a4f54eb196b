/*
 * Runs a file action and reports its outcome through the Moved event. Both overloads execute the
 * base work on the thread pool. If that work throws, Moved is raised with false and the exception
 * is rethrown into the returned task. Otherwise Moved is raised with true after the handler and
 * any child actions have completed.
 */
using System;
using System.Threading.Tasks;

using SyncLib.Replica;
using SyncLib.Messaging;

namespace SyncLib.Syncing
{
    public class MoveSyncFileHandleAction 
        : SyncFileHandleAction, ISyncHandleActionMoved
    {
        #region Events

        public event MovedAction Moved;

        #endregion

        #region Public methods

        public MoveSyncFileHandleAction(ISyncHandler handler, System.Threading.CancellationToken token) : base(handler, token)
        {
        }

        public override Task Execute()
        {
            return Task.Run(async () =>
            {
                try
                {
                    await base.Execute();
                }
                catch (Exception)
                {
                    if (Moved != null)
                    {
                        Moved(this, false);
                    }

                    throw;
                }

                if (Moved != null)
                {
                    Moved(this, true);
                }
            });
        }

        /// <summary>
        /// The calling action is passed through to the base execution unchanged.
        /// </summary>
        public override Task Execute(ISyncHandleAction callingAction)
        {
            return Task.Run(async () =>
            {
                try
                {
                    await base.Execute(callingAction);
                }
                catch (Exception)
                {
                    if (Moved != null)
                    {
                        Moved(this, false);
                    }

                    throw;
                }

                if (Moved != null)
                {
                    Moved(this, true);
                }
            });
        }

        #endregion
    }
}
