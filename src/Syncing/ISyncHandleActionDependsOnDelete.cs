/*
 * An action that waits on deletes. It records depending paths and links child delete actions.
 * OnDeleted matches the DeletedAction signature, so it can be attached to a Deleted event.
 */
namespace SyncLib.Syncing
{
	public interface ISyncHandleActionDependsOnDelete : ISyncHandleAction
	{
		void AddDependingPath(string path);
		void OnDeleted(ISyncHandleActionDeleted path, bool succeed);

		void LinkChild(ISyncHandleActionDeleted action);
	}
}
