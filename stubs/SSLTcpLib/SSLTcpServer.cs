// Stand-in for the SSLTcpLib transport (not served by any registry), written over WebSocketSharp-netstandard:
// a listener (TLS with a PKCS#12 certificate, or plain) whose connections are MessageHandler sessions.
using System.Net;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace SSLTcpLib.Server
{
    public delegate void ClientConnected(MessageHandler pClient);

    public delegate void ClientDisconnected(MessageHandler pClient);

    public delegate void DataReceived(MessageHandler pClient, byte[] pData);

    public class MessageHandler : WebSocketBehavior
    {
        internal SSLTcpServer Server { get; set; }

        public event DataReceived dataReceived;

        public event ClientDisconnected clientDisconnected;

        protected override void OnOpen()
        {
            Server.RaiseClientConnected(this);
        }

        protected override void OnMessage(MessageEventArgs e)
        {
            if (e.IsBinary)
                dataReceived?.Invoke(this, e.RawData);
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
