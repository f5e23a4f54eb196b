/*
 * Represents a new-file action whose two Execute overloads simply defer to the directory action
 * base, so a created file runs its handler and any attached child actions exactly as a directory
 * action does.
 */
using System.Threading.Tasks;

using SyncLib.Replica;
using SyncLib.Messaging;

namespace SyncLib.Syncing
{
    public class CreateFileSyncHandleAction : DirectorySyncHandleAction
    {
        #region Public methods

        public CreateFileSyncHandleAction(ISyncHandler handler, System.Threading.CancellationToken token) : base(handler, token)
        {
        }

        public override System.Threading.Tasks.Task Execute()
        {
            return base.Execute();
        }

        public override System.Threading.Tasks.Task Execute(ISyncHandleAction callingAction)
        {
            return base.Execute(callingAction);            
        }

        #endregion
    }
}
