/*
 * Base for all sync actions. Executing one runs its handler synchronously on a pool thread, then
 * executes each attached child action concurrently, passing itself as the caller, and waits for
 * them all. Children are attached either by LinkToParent or by subclasses through _ChildActions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Newtonsoft.Json;

namespace SyncLib.Syncing
{

    public abstract class SyncHandleAction : ISyncHandleAction
    {
        #region Properties

        public bool Linked { get; set; }

        public ISyncHandler Handler { get; private set; }

        #endregion

        #region Private fields

        protected List<ISyncHandleAction> _ChildActions = new List<ISyncHandleAction>();
        private System.Threading.CancellationToken _Token;

        #endregion

        #region Public methods

        public SyncHandleAction(ISyncHandler handler, System.Threading.CancellationToken token)
        {
            Handler = handler;
            _Token = token;
        }

        public virtual Task Execute()
        {
            return Task.Run(async () =>
            {
                // A cancelled token faults the task before the handler runs, so the child actions
                // are skipped as well.
                _Token.ThrowIfCancellationRequested();

                Handler.Run();

                await Task.WhenAll(
                    _ChildActions.Select(async (action) =>
                    {
                        await Task.Run(async () =>
                        {
                            await action.Execute(this);
                        });
                    }).ToArray()
                );

                // Clearing means a repeated Execute does not rerun the children; if any child
                // throws, WhenAll rethrows and this line is not reached.
                _ChildActions.Clear();            
            });
        }

        public virtual Task Execute(ISyncHandleAction callingAction)
        {
            return Task.Run(async () =>
            {                
                _Token.ThrowIfCancellationRequested();

                Handler.Run();

                await Task.WhenAll(
                    _ChildActions.Select(async (action) => 
                    {
                        await Task.Run(async () =>
                        {
                            await action.Execute(this);
                        });
                    }).ToArray()
                );

                _ChildActions.Clear();
            });
        }

        /// <summary>
        /// Called on the parent with the child as argument. The child is flagged Linked, so the
        /// linker drops it from the top level and it runs only from here.
        /// </summary>
        public void LinkToParent(IDirectorySyncHandleAction action)
        {
            action.Linked = true;

            _ChildActions.Add(action);
        }

        #endregion
    }
}
