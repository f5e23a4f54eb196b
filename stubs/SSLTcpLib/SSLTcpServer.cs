// Stand-in for the SSLTcpLib transport (not served by any registry), written over WebSocketSharp-netstandard:
// a listener (TLS with a PKCS#12 certificate, or plain) whose connections are MessageHandler sessions.
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace SSLTcpLib.Server
{
    public delegate void ClientConnected(MessageHandler pClient);

    public delegate void ClientDisconnected(MessageHandler pClient);

    public delegate void DataReceived(MessageHandler pClient, byte[] pData);

    public class MessageHandler : WebSocketBehavior
    {
        private readonly List<byte[]> _Pending = new List<byte[]>();
        private DataReceived _DataReceived;

        internal SSLTcpServer Server { get; set; }

        /// <summary>
        /// Data that arrives before anyone listens is kept and handed to the first listener.
        /// </summary>
        public event DataReceived dataReceived
        {
            add
            {
                List<byte[]> pending;
                lock (_Pending)
                {
                    _DataReceived += value;
                    pending = new List<byte[]>(_Pending);
                    _Pending.Clear();
                }
                foreach (var data in pending)
                    value(this, data);
            }
            remove
            {
                lock (_Pending)
                    _DataReceived -= value;
            }
        }

        public event ClientDisconnected clientDisconnected;

        protected override void OnOpen()
        {
            // websocket-sharp hands a message that arrived before OnOpen ended on with delegate BeginInvoke, which
            // .NET does not support (the connection is then dropped): such messages are taken from its queue
            // here and kept for the first listener, and the connection is announced on another thread.
            var socket = Context.WebSocket;
            var queueLock = QueueLockField.GetValue(socket);
            var queue = (Queue<MessageEventArgs>)QueueField.GetValue(socket);
            lock (queueLock)
            {
                lock (_Pending)
                {
                    while (queue.Count > 0)
                    {
                        var e = queue.Dequeue();
                        if (e.IsBinary)
                            _Pending.Add(e.RawData);
                    }
                }
            }
            Task.Run(() => Server.RaiseClientConnected(this));
        }

        private static readonly FieldInfo QueueLockField = typeof(WebSocket).GetField("_forMessageEventQueue", BindingFlags.NonPublic | BindingFlags.Instance);
        private static readonly FieldInfo QueueField = typeof(WebSocket).GetField("_messageEventQueue", BindingFlags.NonPublic | BindingFlags.Instance);

        protected override void OnMessage(MessageEventArgs e)
        {
            if (!e.IsBinary)
                return;
            DataReceived handler;
            lock (_Pending)
            {
                handler = _DataReceived;
                if (handler == null)
                {
                    _Pending.Add(e.RawData);
                    return;
                }
            }
            handler(this, e.RawData);
        }

        protected override void OnClose(CloseEventArgs e)
        {
            clientDisconnected?.Invoke(this);
        }

        public new void Send(byte[] pData)
        {
            if (State == WebSocketState.Open)
                base.Send(pData);
        }
    }

    public class SSLTcpServer
    {
        private readonly WebSocketServer _Server;

        public event ClientConnected clientConnected;

        public int Port { get { return _Server.Port; } }

        public SSLTcpServer(IPAddress pAddress, int pPort, string pCertPath, string pCertPassword)
        {
            _Server = new WebSocketServer(pAddress, pPort, true);
            _Server.SslConfiguration.ServerCertificate = X509CertificateLoader.LoadPkcs12FromFile(pCertPath, pCertPassword);
            _Server.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls12;
            AddService();
        }

        public SSLTcpServer(IPAddress pAddress, int pPort)
        {
            _Server = new WebSocketServer(pAddress, pPort, false);
            AddService();
        }

        private void AddService()
        {
            _Server.Log.Level = LogLevel.Fatal;
            _Server.AddWebSocketService<MessageHandler>("/", pHandler => pHandler.Server = this);
        }

        internal void RaiseClientConnected(MessageHandler pClient)
        {
            clientConnected?.Invoke(pClient);
        }

        public void Start()
        {
            _Server.Start();
        }

        public void Stop()
        {
            _Server.Stop();
        }
    }
}
