using SyncLib.Syncing;
using System;
using System.Threading.Tasks;

namespace SyncLib.Messaging.Messages
{
    /// <summary>
    /// Sends one message and waits on a single AutoResetEvent that is set by a matching response, a
    /// disconnect, or cancellation.
    /// </summary>
    public class MessageSender : Base, IMessageSender
    {
        private bool _blnConnectionFailed = false;
        private bool _blnCancelled = false;

        private SyncClient Client
        {
            get { return _objClient; }
            set
            {
                _objClient = value;
                // Setting the client registers the disconnect handler, so every constructor hooks
                // it; Send and Notify unhook it when done.
                _objClient.disconnected += _objClient_Disconnected;
            }
        }

        private Message Request
        {
            get { return _objRequest; }
            set { _objRequest = value; }
        }

        private ResponseMessage Response { get; set; }

        private System.Threading.AutoResetEvent _objAutoResetEvent = new System.Threading.AutoResetEvent(false);

        private Message _objRequest;
        private SyncClient _objClient;

        public MessageSender(SyncClient pClient, RequestMessage pMessage)
        {
            Client = pClient;
            Request = pMessage;
        }

        public MessageSender(SyncClient pClient, Events.Subscribe.SubscribeMessage pMessage)
        {
            Client = pClient;
            Request = pMessage;
        }

        public MessageSender(SyncClient pClient, Events.Event.EventMessage pMessage)
        {
            Client = pClient;
            Request = pMessage;
        }

        public MessageSender(SyncClient pClient, NotificationMessage pMessage)
        {
            Client = pClient;
            Request = pMessage;
        }

        /// <summary>
        /// Wakes the waiting Send, which then throws ClientDisconnectedException.
        /// </summary>
        private void _objClient_Disconnected(ISyncClient pClient)
        {
            pClient.disconnected -= _objClient_Disconnected;
            _blnConnectionFailed = true;
            _objAutoResetEvent.Set();
        }

        public void SetResponse(ResponseMessage pMessage)
        {
            // A response with a different ID is ignored and Send keeps waiting.
            if (pMessage.ID.Equals(Request.ID))
            {
                Log.Debug($"Response received for request {Request.Name} with id {Request.ID}");
                Response = pMessage;
                _objAutoResetEvent.Set();
            }
        }

        public async Task<ResponseMessage> Send(System.Threading.CancellationToken pCancellationToken = default(System.Threading.CancellationToken))
        {
            // The registration is disposed when Send ends, so a later cancellation no longer
            // touches this sender.
            using var objRegistration = pCancellationToken.Register(() =>
            {
                _blnCancelled = true;
                _objAutoResetEvent.Set();
            });

            return await Task.Run(() =>
            {
                Log.Debug("Sending request " + Request.Name + " with id " + Request.ID + " with Client " +
                          Client.ID);
                Client.Send(Request.GetBytes());

                // 6 * 100000 ms = 600,000 ms = 10 minutes, matching the 600 and the message text
                // below.
                var result = _objAutoResetEvent.WaitOne(6 * 100000);
                Client.disconnected -= _objClient_Disconnected;
                // Checked in order: timeout, then disconnect, then cancellation; when none applies
                // the stored response is returned.
                if (!result)
                {
                    throw new RequestMessageTimeoutException(
                        600, "The " + Request.Name + " message with id " +
                                     Request.ID + " has not received a response after 10 minutes");
                }

                if (_blnConnectionFailed)
                {
                    throw new ClientDisconnectedException(string.Format("The {0} message with id {1} failed: SyncClient disconnected.",
                        Request.Name, Request.ID));
                }

                if (_blnCancelled)
                {
                    throw new SyncCancelledException(Request.TaskID,
                        string.Format("The {0} message with id {1} failed: the sync has been cancelled.", Request.Name,
                            Request.ID));
                }

                return Response;
            });
        }

        /// <summary>
        /// No response is awaited; the disconnect handler is removed once the bytes are handed to
        /// the client.
        /// </summary>
        public void Notify()
        {
            Task.Run(() =>
            {
                Log.Debug("Sending notification " + Request.Name);
                Client.Send(Request.GetBytes());
                Client.disconnected -= _objClient_Disconnected;
            });
        }
    }
}
