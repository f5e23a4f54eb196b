/*
 * Concrete file-level action that adds no behaviour of its own; execution comes entirely from the
 * base action.
 */
using SyncLib.Replica;
using SyncLib.Messaging;

namespace SyncLib.Syncing
{
    public class SyncFileHandleAction : SyncHandleAction, IFileSyncHandleAction
    {
        #region Public methods

        public SyncFileHandleAction(ISyncHandler handler, System.Threading.CancellationToken token) : base(handler, token)
        {
        }

        #endregion
    }
}
