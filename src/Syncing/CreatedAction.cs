/*
 * Callback signature for a created sync action, with a flag that tells whether it succeeded.
 */
namespace SyncLib.Syncing
{
	public delegate void CreatedAction(ISyncHandleAction action, bool succeed);
}
