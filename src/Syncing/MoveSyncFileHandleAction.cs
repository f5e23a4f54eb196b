using System;
using System.Threading.Tasks;

using SyncLib.Replica;
using SyncLib.Messaging;

namespace SyncLib.Syncing
{
    public class MoveSyncFileHandleAction 
        : SyncFileHandleAction, ISyncHandleActionMoved
    {
        #region Events

        public event MovedAction Moved;

        #endregion

        #region Public methods

        public MoveSyncFileHandleAction(ISyncHandler handler, System.Threading.CancellationToken token) : base(handler, token)
        {
        }

        public override Task Execute()
        {
            try
            {
                return Task.Run(async () =>
                {
                    await base.Execute();

                    if (Moved != null)
                    {
                        Moved(this, true);
                    }
                });
            }
            catch (Exception)
            {
                if (Moved != null)
                {
                    Moved(this, false);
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

                    if (Moved != null)
                    {
                        Moved(this, true);
                    }
                });
            }
            catch (Exception)
            {
                if (Moved != null)
                {
                    Moved(this, false);
                }

                throw;
            }
        }

        #endregion
    }
}
