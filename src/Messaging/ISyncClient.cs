/*
 * Client end of the message connection. It connects to a host and port using client info and proxy
 * settings, then exposes its status, endpoint and auth context. It raises connected, disconnected
 * and messageReceived events. Outgoing traffic goes through Notify, which returns nothing, and
 * Request, which returns a task of a typed response. Subscribe and UnSubscribe return a task of a
 * response, and raiseEvent and Send for raw bytes return nothing.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using SyncLib.Messaging.Enum;
using SyncLib.Messaging.Messages;
using SyncLib.Messaging.Messages.Events.Event;
using SyncLib.Messaging.Messages.Events.Subscribe;
using SyncLib.Messaging.Messages.Events.UnSubscribe;

namespace SyncLib.Messaging
{
    public interface ISyncClient
    {
        event ConnectionHandler connected;

        event ConnectionHandler disconnected;

        event MessageReceived messageReceived;

        Guid ID { get; }

        AuthContext AuthContext { get; }

        ClientInfo ClientInfo { get; set; }

        string HostName { get; }

		int Port { get; }

		ConnectionStatus Status { get; }

		IPEndPoint UserEndPoint { get; }

		void Close();

		/// <summary>
		/// Returns void despite its Async name, so callers get no task to await.
		/// </summary>
		void ConnectAsync(string pHostname, int pPort, ClientInfo pInfo, ProxySettings pProxySettings);

		void Notify(NotificationMessage pMessage);

		void raiseEvent(EventMessage pEvent);

		/// <summary>
		/// T must derive from ResponseMessage. The token defaults to default(CancellationToken),
		/// which never cancels, so a caller that passes none cannot stop the wait.
		/// </summary>
		Task<T> Request<T>(RequestMessage pMessage, CancellationToken pCancellationToken = default(CancellationToken)) where T : ResponseMessage;
		void Send(byte[] pData);

		Task<ResponseMessage> Subscribe(SubscribeMessage pMessage);

		Task<ResponseMessage> UnSubscribe(UnSubscribeMessage pMessage);
	}
}
