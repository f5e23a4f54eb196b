/*
 * Sync handle actions for directories. DirectorySyncHandleAction passes the handler and the
 * cancellation token on to SyncHandleAction, and CreateDirectorySyncHandleAction adds a Created
 * event that listeners can subscribe to.
 */
using System.Collections.Concurrent;
using System.Threading;

namespace SyncLib.Syncing
{
    public class DirectorySyncHandleAction : SyncHandleAction, IDirectorySyncHandleAction
    {
        public DirectorySyncHandleAction(ISyncHandler handler, CancellationToken token) : base(handler, token)
        { }
    }
    /// <summary>
    /// Sync handle action for directories created by sync event handling
    /// </summary>
    public class CreateDirectorySyncHandleAction : DirectorySyncHandleAction
    {
        #region PUBLIC EVENTS
        public event CreatedAction Created;
        #endregion

        public CreateDirectorySyncHandleAction(
            ISyncHandler handler, 
            CancellationToken token) 
            : base(handler, token)
        { }
    }
}
