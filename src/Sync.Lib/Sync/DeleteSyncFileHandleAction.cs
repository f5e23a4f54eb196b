using System;
using System.Threading.Tasks;

using SyncLib.Replica;
using SyncLib.Messaging;

namespace SyncLib.Syncing
{
    public class DeleteSyncFileHandleAction :
        SyncFileHandleAction, ISyncHandleActionDeleted
    {
        #region Events

        public event DeletedAction Deleted;

        #endregion

        #region Public methods

        public DeleteSyncFileHandleAction(ISyncHandler handler, System.Threading.CancellationToken token)
            : base(handler, token)
        {
        }

        public override Task Execute()
        {
            try
            {
                return Task.Run(async () =>
                {
                    await base.Execute();

                    if (Deleted != null)
                    {
                        Deleted(this, true);
                    }
                });
            }
            catch (Exception)
            {
                if (Deleted != null)
                {
                    Deleted(this, false);
                }

                throw;
            }
        }

        public override Task Execute(ISyncHandleAction callingAction)
        {
            try
            {
                return Task.Run(async () =>
                {
                    await base.Execute(callingAction);

                    if (Deleted != null)
                    {
                        Deleted(this, true);
                    }
                });
            }
            catch (Exception)
            {
                if (Deleted != null)
                {
                    Deleted(this, false);
                }

                throw;
            }
        }

        public void AddToChildActions(ISyncHandleActionDeleted action)
        {
            _ChildActions.Add(action);
        }

        #endregion
    }
}
