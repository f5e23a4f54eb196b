/*
 * SyncClient carries framed messages over one of two transports: an outgoing SSLTcpClient that
 * ConnectAsync creates, or an accepted server-side MessageHandler passed to the constructor. Send
 * writes to whichever transport is set. Incoming bytes go to HandleDataReceived, which builds a
 * message with MessageFactory and answers Ident and Ping itself. Other responses are matched by ID
 * to the MessageSender that Request, Subscribe or UnSubscribe stored in _dicRequests; remaining
 * messages are raised through messageReceived. A KeepAliveMonitor is reset on every send and
 * receive, and a static clientInfoChanged event is shared by all server-side instances so they can
 * react to each other's Ident.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using log4net.Config;
using SSLTcpLib;
using SyncLib.Messaging.Enum;
using SyncLib.Messaging.Messages;
using SyncLib.Messaging.Messages.Events.Event;
using SyncLib.Messaging.Messages.Events.Subscribe;
using SyncLib.Messaging.Messages.Events.UnSubscribe;
using SyncLib.Messaging.Messages.Request;
using SyncLib.Messaging.Messages.Response;
using SSLTcpLib.Client;
using SSLTcpLib.Server;
using WebSocketSharp;
using WebSocketSharp.Server;
using ConnectionStatus = SyncLib.Messaging.Enum.ConnectionStatus;

namespace SyncLib.Messaging
{
    public class SyncClient : Base, ISyncClient
    {
        /// <summary>
        /// Starts as a random Guid and is replaced when a received Ident carries a LocationID that
        /// parses as a Guid; it appears in every log line.
        /// </summary>
        private Guid _gidID = Guid.NewGuid();
        public Guid ID { get { return _gidID; } }
        
        public ClientInfo ClientInfo { get; set; }
        public AuthContext AuthContext { get; private set; }

        public string HostName { get { return _objClient.HostName; } }
        public int Port { get { return _objClient.Port; } }
        /// <summary>
        /// Reads from the server-side handler's context, so it applies to instances built with the
        /// MessageHandler constructor.
        /// </summary>
        public IPEndPoint UserEndPoint { get { return _objServer.Context.UserEndPoint; } }

        private SSLTcpLib.Server.MessageHandler _objServer;
        private SSLTcpClient _objClient;
        private KeepAliveMonitor _objKeepAliveMonitor;

        /// <summary>
        /// Pending requests keyed by request message ID. Entries are added on the caller's thread
        /// and removed from receive tasks, hence the concurrent dictionary; Add through IDictionary
        /// throws if the same ID is registered twice.
        /// </summary>
        private IDictionary<Guid, MessageSender> _dicRequests = new ConcurrentDictionary<Guid, MessageSender>();
        
        public event ConnectionHandler connected;
        public event ConnectionHandler disconnected;
        /// <summary>
        /// Static, so one invocation list is shared by every SyncClient instance.
        /// </summary>
        public static event ConnectionHandler clientInfoChanged;
        public event MessageReceived messageReceived;

        private ConnectionStatus _enuStatus = ConnectionStatus.Disconnected;
        public ConnectionStatus Status
        {
            get
            {
                return _enuStatus;
            }
            private set
            {
                Log.Info("Client " + ID.ToString() + ": status " + value.ToString());
                _enuStatus = value;
            }
        }

        public SyncClient() : base()
        {
            AuthContext = new AuthContext(this);
        }

        public SyncClient(SSLTcpLib.Server.MessageHandler pConnection) : this()
        {
            // A server-side instance wraps an already accepted socket, so its status comes
            // straight from the socket state.
            Status = (pConnection.State == WebSocketState.Open ? ConnectionStatus.Connected : ConnectionStatus.Disconnected);

            _objServer = pConnection;

            // The connection already exists here, whereas outgoing clients start the monitor only
            // after the ident handshake.
            StartKeepAliveMonitor();

            _objServer.clientDisconnected += delegate(SSLTcpLib.Server.MessageHandler pClient)
            {
                Close();
                Log.Info("Server raised clientDisconnected event: Closed the connection.");
            };

            // Server data is handled on the raising thread, while outgoing-client data is moved
            // onto Task.Run.
            _objServer.dataReceived += delegate(SSLTcpLib.Server.MessageHandler pClient, byte[] pData)
            {
                HandleDataReceived(pData);
            };

            // Notify about changes
            clientInfoChanged += SyncClient_clientInfoChanged;
        }

        /// <summary>
        /// Runs on every subscribed instance when any instance receives an Ident. Example: A
        /// already holds location X and is not a server; B then receives an Ident for X, so in A's
        /// handler pClient is B, the IDs match, and A closes itself.
        /// </summary>
        void SyncClient_clientInfoChanged(SyncClient pClient)
        {
            if (ClientInfo != null)
            {
                if (ClientInfo.Type != LocationType.Server)
                {
                    if (this != pClient && pClient.ClientInfo.ID == ClientInfo.ID)
                    {
                        Log.Info("Closing client " + pClient.ClientInfo.ID + " locationid already in use");
                        Close();
                    }
                }
            }
        }

        #region Client Functions

        /// <summary>
        /// Events are attached before connecting so the connected callback is not missed. Status
        /// stays Connecting until the ident request is acknowledged, and ClientInfo is set first so
        /// the incoming ACK is not dropped by HandleDataReceived.
        /// </summary>
        public void ConnectAsync(string pHostname, int pPort, ClientInfo pInfo, ProxySettings pProxySettings)
        {
            // Set connecting status
            Status = ConnectionStatus.Connecting;

            ClientInfo = pInfo;

            _objClient = new SSLTcpClient();
            AddClientEvents();

            try
            {
                Log.Info("Client " + ID.ToString() + ": connecting...");
                this._objClient.ConnectAsync(pHostname, pPort, pProxySettings);
            }
            catch (Exception pEx)
            {
                Log.Error("Client " + ID .ToString()+": connection failed");
                Log.Error(pEx);

                Close();
            }

        }

        private void AddClientEvents()
        {
            // Connection completed
            _objClient.connected += delegate(SSLTcpClient pClient) {
                Task.Run(()=> {
                    // Connection is established, send own ident info
                    try
                    {
                        // Task.Wait takes milliseconds, so the exception reports seconds: a
                        // timeout of 30000 is reported as 30.0.
                        if (!this.Request<ACK>(new Ident(ClientInfo)).Wait(Settings.MessageTimeOut))
                            throw new RequestMessageTimeoutException(Settings.MessageTimeOut / 1000.0, "The ident message has not received a response in time");

                        // Handshake completed: Update client status
                        Status = ConnectionStatus.Connected;

                        StartKeepAliveMonitor();

                        if (connected != null)
                        {
                            connected(this);
                        }
                    }
                    catch(Exception pEx)
                    {
                        Log.Error("Client " + ID.ToString() + ": failed sending ident info", pEx);
                        Close();
                    }
                });
            };

            _objClient.disconnected += delegate(SSLTcpClient pClient) {
                Log.Info("Client " + ID.ToString() + ": raised disconnected event: Close the connection.");
                Close();
            };

            _objClient.dataReceived += delegate(SSLTcpClient pClient, byte[] pData) {
                // Each received chunk is handled in its own task, so handling can overlap.
                Task.Run(()=> {
                    HandleDataReceived(pData);
                });
            };
        }

        /// <summary>
        /// Work runs on the thread pool and the method returns at once; callers cannot assume the
        /// transport is closed on return. An exception in any step is logged and skips the steps
        /// after it.
        /// </summary>
        public void Close()
        {
            Task.Run(()=> {
                Log.Info("Client " + ID.ToString() + ": closing client");
                Status = ConnectionStatus.Disconnected;

                try
                {
                    if (_objClient != null) { _objClient.Close(); }

                    if (_objServer != null) { _objServer.Close(); }

                    if (_objKeepAliveMonitor != null) { _objKeepAliveMonitor.Shutdown(); }

                    if (disconnected != null) { disconnected(this); }

                    // Removing the handler drops the static event's reference to this instance.
                    clientInfoChanged -= SyncClient_clientInfoChanged;
                }
                catch(Exception pEx)
                {
                    Log.Error(pEx);
                }
            });
            
        }
        #endregion

        /// <summary>
        /// Send a request message and await its response, throws a SyncException when the response status isn't Success
        /// </summary>
        /// <typeparam name="T">Type of response</typeparam>
        /// <param name="pMessage">Request message to send</param>
        /// <returns></returns>
        public async Task<T> Request<T>(RequestMessage pMessage, CancellationToken pCancellationToken=default(CancellationToken)) where T : ResponseMessage
        {
            // Registering before sending lets a response that arrives quickly find its sender.
            MessageSender objSender = new MessageSender(this, pMessage);
            _dicRequests.Add(pMessage.ID, objSender);

            try
            {  
                ResponseMessage objReturn = await objSender.Send(pCancellationToken);
                // HandleDataReceived may already have removed the entry; Remove then just returns
                // false.
                _dicRequests.Remove(pMessage.ID);

                // A non-Success status becomes a SyncException; a response of a type other than T
                // fails the cast below. Both are caught, logged and rethrown.
                if (objReturn.Status != SyncLib.Messaging.Enum.ResponseCode.Success)
                {
                    Log.Error(string.Format("Something went wrong on the remote: request [{0}] got a non-Success response [{1}] id = [{2}] status = [{3}]", pMessage.GetType().FullName, objReturn.GetType().FullName, pMessage.ID, objReturn.Status.ToString()));
                    throw new SyncException(objReturn.Status, "");
                }
                return (T)objReturn;
            }
            catch(Exception pEx)
            {
                // Inner exceptions are logged individually before the plain rethrow, which keeps
                // the original stack trace.
                if (pEx is AggregateException)
                {
                    foreach(Exception pIEx in (pEx as AggregateException).InnerExceptions)
                    {
                        Log.Error("Request failed inner ex", pIEx);
                    }
                }
                _dicRequests.Remove(pMessage.ID);
                throw;
            }
        }

        /// <summary>
        /// Notifications expect no response, so nothing is registered in _dicRequests.
        /// </summary>
        public void Notify(NotificationMessage pMessage)
        {
            MessageSender objSender = new MessageSender(this, pMessage);
            objSender.Notify();
        }

        /// <summary>
        /// Unlike Request, the response is returned without checking its status, and the entry is
        /// removed however the send ends.
        /// </summary>
        public async Task<ResponseMessage> Subscribe(SubscribeMessage pMessage)
        {
            MessageSender objSender = new MessageSender(this, pMessage);
            _dicRequests.Add(pMessage.ID, objSender);

            try
            {
                return await objSender.Send();
            }
            finally
            {
                _dicRequests.Remove(pMessage.ID);
            }
        }

        public async Task<ResponseMessage> UnSubscribe(UnSubscribeMessage pMessage)
        {
            MessageSender objSender = new MessageSender(this, pMessage);
            _dicRequests.Add(pMessage.ID, objSender);

            try
            {
                return await objSender.Send();
            }
            finally
            {
                _dicRequests.Remove(pMessage.ID);
            }
        }

        public void raiseEvent(EventMessage pEvent)
        {
            Send(pEvent.GetBytes());
        }

        /// <summary>
        /// Only one transport is normally set. Resetting the monitor means outgoing traffic also
        /// postpones the next keep-alive ping.
        /// </summary>
        public void Send(byte[] pData)
        {
            if (_objClient != null)
            {
                _objClient.Send(pData);
            }

            if (_objServer != null)
            {
                _objServer.Send(pData);
            }

            if (_objKeepAliveMonitor != null) { _objKeepAliveMonitor.Reset(); }
        }

        private void HandleDataReceived(byte[] pData)
        {

            // Any incoming data counts as proof that the peer is alive.
            if (_objKeepAliveMonitor != null) { _objKeepAliveMonitor.Reset(); }

            SyncLib.Messaging.Messages.Message objMessage = SyncLib.Messaging.Messages.MessageFactory.Create(pData);

            // Ident and Ping are answered before the ClientInfo check below, so they work before
            // the handshake has finished.
            if (objMessage is Ident)
            {
                Task.Run(() => {
                    Ident objIdent = objMessage as Ident;
                    Log.Info("Client " + ID.ToString() + ": received ident info");
                    Log.Info("Location ID: " + objIdent.LocationID);
                    Log.Info("Location Name: " + objIdent.LocationName);
                    Log.Info("Location Type: " + objIdent.LocationType);
                    Log.Info("Location Version: " + objIdent.LocationVersion);

                    Guid updatedId;
                    // If ID is parsable, switch to using that number
                    if (Guid.TryParse(objIdent.LocationID, out updatedId))
                    {
                        _gidID = updatedId;
                        Log.Info("Switched Client ID to " + objIdent.LocationID);
                    }

                    ClientInfo = new ClientInfo(objIdent.LocationID, objIdent.LocationVersion, objIdent.LocationType, objIdent.LocationName);
                    
                    // The ACK reuses the Ident's message ID so the peer's Request<ACK> can match
                    // it.
                    Send(new ACK(objIdent.ID, ResponseCode.Success).GetBytes());

                    if (clientInfoChanged != null)
                    {
                        clientInfoChanged(this);
                    }
                });
                return;
            }
            else if(objMessage is Ping)
            {
                Task.Run(() => {
                    Log.Debug("Ping received, replying");
                    // The Pong carries the Ping's ID so the peer's keep-alive Request<Pong>
                    // completes.
                    Send(new Pong(objMessage.ID, ResponseCode.Success).GetBytes());
                });
                return;
            }
            else if (objMessage is Pong)
            {
                // A Pong does not return here; it falls through to complete the pending keep-alive
                // request below.
                Log.Debug("Pong received");
            }

            // On a server-side instance, ClientInfo is set inside the Ident task, so other
            // messages arriving before that task finishes are dropped.
            if (ClientInfo == null)
            {
                Log.Error("Receiving message " + objMessage.Name + " while ClientInfo isn't set");
                Log.Error("Ignoring");
                return;
            }

            if (objMessage is ResponseMessage)
            {
                // Responses whose ID is no longer registered, for example after the request
                // already failed, are discarded.
                if (_dicRequests.ContainsKey(objMessage.ID))
                {
                    ResponseMessage objResponse = objMessage as ResponseMessage;
                    MessageSender objSender = _dicRequests[objResponse.ID];
                    _dicRequests.Remove(objResponse.ID);
                    objSender.SetResponse(objResponse);
                }
            }
            else
            {
                // Messages that are not responses go to subscribers together with the receiving
                // client.
                if(messageReceived != null)
                {
                    messageReceived(this, objMessage);
                }
            }
        }

        private void StartKeepAliveMonitor()
        {
            // A new monitor is created on each call and replaces the field.
            _objKeepAliveMonitor = new KeepAliveMonitor();

            _objKeepAliveMonitor.keepAliveSendTimeoutReceived += delegate(object sender, EventArgs e) {
                // Send a ping message to check disconnection
                Task.Run(() => {
                    try
                    {
                        // Any failure of the ping request, including a non-Success or mistyped
                        // response, ends up in the catch and closes the connection.
                        this.Request<Pong>(new Ping()).Wait();
                    }
                    catch (Exception pEx)
                    {
                        Log.Error("KeepAlive Ping/Pong message threw an exception: " + pEx.Message + " -- closing client connection");
                        Close();
                    }
                });
            };

            // The monitor's shutdown signal closes the whole client, not just the monitor.
            _objKeepAliveMonitor.shutdownReceived += delegate(object sender, EventArgs e) {
                Close();
            };

            _objKeepAliveMonitor.Start();
        }
    }
}
