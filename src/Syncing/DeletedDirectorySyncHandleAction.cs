/*
 * Deletes a directory only after all of its linked deleted children have finished. LinkChild
 * records each child's path in _DependingPaths and adds this action as that child's child action,
 * so the child's execution ends by calling Execute(callingAction) here. Each such call, or a
 * successful OnDeleted notification, removes one path. The removal that empties the list runs the
 * base execution, which runs this handler and then its own child actions. Deleted reports the
 * success or failure of that final run.
 */
namespace SyncLib.Syncing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using SyncLib.Replica;
    using SyncLib.Messaging;

    public class DeletedDirectorySyncHandleAction :
        DirectorySyncHandleAction, ISyncHandleActionDeleted, ISyncHandleActionDependsOnDelete
    {
        #region Events

        public event DeletedAction Deleted;

        #endregion

        #region Private fields

        /// <summary>
        /// Paths of linked children still pending; removals made from child callbacks lock the list
        /// itself because children finish on different pool threads.
        /// </summary>
        private List<string> _DependingPaths = new List<string>();

        #endregion

        #region Public methods

        public DeletedDirectorySyncHandleAction(ISyncHandler handler, System.Threading.CancellationToken token) 
            : base(handler, token)
        {
        }

        public virtual Task Execute()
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

                    throw;
                }

                if (Deleted != null)
                {
                    Deleted(this, true);
                }
            });
        }

        /// <summary>
        /// While other paths remain, the returned task completes without deleting anything.
        /// Example: with children a/x and a/y linked, the call from a/x leaves one path; the call
        /// from a/y empties the list and the directory is deleted.
        /// </summary>
        public virtual Task Execute(ISyncHandleAction callingAction)
        {
            return Task.Run(async () =>
            {
                bool last;
                lock (_DependingPaths)
                {
                    _DependingPaths.Remove(callingAction.Handler.CompareEvent.Event.Path);
                    last = _DependingPaths.Count == 0;
                }

                if (last)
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

                        throw;
                    }

                    if (Deleted != null)
                    {
                        Deleted(this, true);
                    }
                }
            });
        }

        public void AddToChildActions(ISyncHandleActionDeleted action)
        {
            _ChildActions.Add(action);
        }

        /// <summary>
        /// Ignores a path already recorded, so each path needs only one removal before the
        /// directory can run.
        /// </summary>
        public void AddDependingPath(string path)
        {
            if (!_DependingPaths.Contains(path))
            {
                _DependingPaths.Add(path);
            }
        }

        /// <summary>
        /// Unsubscribes first so later notifications from this child are not received; a failed
        /// child leaves its path recorded, so the directory is not deleted through this route.
        /// </summary>
        public void OnDeleted(ISyncHandleActionDeleted action, bool succeed)
        {
            action.Deleted -= OnDeleted;

            if (!succeed)
            {
                return;
            }

            bool last;
            lock (_DependingPaths)
            {
                _DependingPaths.Remove(action.Handler.CompareEvent.Event.Path);
                last = _DependingPaths.Count == 0;
            }

            if (last)
            {
                Execute();
            }
        }

        /// <summary>
        /// Setting Linked makes the linker drop this directory from the top-level list, leaving it
        /// to be triggered by its children.
        /// </summary>
        public void LinkChild(ISyncHandleActionDeleted action)
        {
            Linked = true;

            _DependingPaths.Add(action.Handler.CompareEvent.Event.Path);

            action.AddToChildActions(this);
        }

        #endregion
    }
}
