/*
 * Signature of ISyncHandleActionDeleted.Deleted, which passes the delete action and whether it
 * succeeded.
 */
namespace SyncLib.Syncing
{
	public delegate void DeletedAction(ISyncHandleActionDeleted action, bool succeed);
}
