/*
 * A sending contract with no arguments: Notify expects no reply, Send returns a cancellable task
 * of ResponseMessage, and SetResponse takes a ResponseMessage.
 */
using System.Threading;
using System.Threading.Tasks;

namespace SyncLib.Messaging.Messages
{
    public interface IMessageSender
    {
        void Notify();

        Task<ResponseMessage> Send(CancellationToken pCancellationToken = default(CancellationToken));

        void SetResponse(ResponseMessage pMessage);
    }
}
