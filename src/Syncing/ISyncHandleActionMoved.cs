/*
 * A sync action that raises Moved using the MovedAction signature.
 */
namespace SyncLib.Syncing
{
	public interface ISyncHandleActionMoved : ISyncHandleAction
	{
		event MovedAction Moved;
	}
}
