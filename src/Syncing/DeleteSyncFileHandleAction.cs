/*
 * Runs a file action and tells subscribers to Deleted whether it succeeded. Each Execute overload
 * runs the base work on the thread pool. If that work throws, it raises Deleted with false and
 * rethrows; otherwise it raises Deleted with true. A deleted parent directory registers itself
 * through AddToChildActions, so it is executed after this file's handler has run.
 */
using System;
using System.Threading.Tasks;

using SyncLib.Replica;
using SyncLib.Messaging;

namespace SyncLib.Syncing
{
    public class DeleteSyncFileHandleAction :
        SyncFileHandleAction, ISyncHandleActionDeleted
    {
        #region Events

        public event DeletedAction Deleted;

        #endregion

        #region Public methods

        public DeleteSyncFileHandleAction(ISyncHandler handler, System.Threading.CancellationToken token)
            : base(handler, token)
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
                    if (Deleted != null)
                    {
                        Deleted(this, false);
                    }

                    // Rethrowing after the notification keeps the failure in the returned task, so
                    // callers awaiting it still observe the exception.
                    throw;
                }

                if (Deleted != null)
                {
                    Deleted(this, true);
                }
            });
        }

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
                    if (Deleted != null)
                    {
                        Deleted(this, false);
                    }

                    throw;
                }

                if (Deleted != null)
                {
                    Deleted(this, true);
                }
            });
        }

        /// <summary>
        /// Called by a deleted parent directory while linking; the base execution then calls that
        /// directory's Execute(this) once this file's handler and earlier children finish.
        /// </summary>
        public void AddToChildActions(ISyncHandleActionDeleted action)
        {
            _ChildActions.Add(action);
        }

        #endregion
    }
}
