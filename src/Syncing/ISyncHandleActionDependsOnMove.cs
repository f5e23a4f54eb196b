/*
 * An action tied to moves: it takes move lock paths, is told about a moved action and links a
 * delete action as a move.
 */
namespace SyncLib.Syncing
{
	public interface ISyncHandleActionDependsOnMove : ISyncHandleAction
	{
		void AddMoveLocks(string path);
		void OnMoved(ISyncHandleActionMoved path);

		void LinkAsMove(ISyncHandleActionDeleted action);
	}
}
