namespace SyncLib.Syncing
{
	public interface ISyncHandleActionDependsOnDelete : ISyncHandleAction
	{
		void AddDepeningPath(string path);
		void OnDeleted(ISyncHandleActionDeleted path, bool succeed);

		void LinkChild(ISyncHandleActionDeleted action);
	}
}
