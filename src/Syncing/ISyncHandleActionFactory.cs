/*
 * Creates one ISyncHandleAction for a handler, together with a cancellation token.
 */
using System.Threading;

namespace SyncLib.Syncing
{
	public interface ISyncHandleActionFactory
	{
		ISyncHandleAction CreateAction(ISyncHandler handler, CancellationToken token);
	}
}
