/*
 * Signature of ISyncHandleActionMoved.Moved, which passes the action and whether it succeeded.
 */
namespace SyncLib.Syncing
{
	public delegate void MovedAction(ISyncHandleAction action, bool succeed);
}
