/*
 * A unit of sync work. Execute runs it, optionally with the action that called it, and
 * LinkToParent links it under a parent directory action. Linked is settable.
 */
using System.Threading.Tasks;

namespace SyncLib.Syncing
{
    public interface ISyncHandleAction
    {

        ISyncHandler Handler { get; }
        bool Linked { get; set; }
        Task Execute();

        Task Execute(ISyncHandleAction callingAction);

        void LinkToParent(IDirectorySyncHandleAction action);
    }
}
