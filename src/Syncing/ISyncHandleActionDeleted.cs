/*
 * A delete action that raises Deleted and collects child delete actions.
 */
namespace SyncLib.Syncing
{
    public interface ISyncHandleActionDeleted : ISyncHandleAction
    {
        event DeletedAction Deleted;

        void AddToChildActions(ISyncHandleActionDeleted action);
    }
}
