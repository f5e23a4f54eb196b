// Stand-in for the SSLTcpLib transport (not served by any registry), written over WebSocketSharp-netstandard:
// a TLS client connection that accepts the server's self-signed certificate.
using System.Security.Authentication;
using System.Threading.Tasks;
using WebSocketSharp;

namespace SSLTcpLib.Client
{
    public delegate void ClientConnected(SSLTcpClient pClient);

    public delegate void ClientDisconnected(SSLTcpClient pClient);

    public delegate void DataReceived(SSLTcpClient pClient, byte[] pData);

    public class SSLTcpClient
    {
        private WebSocket _Socket;

        public string HostName { get; private set; }

        public int Port { get; private set; }

        public event ClientConnected connected;

        public event ClientDisconnected disconnected;

        public event DataReceived dataReceived;

        public void ConnectAsync(string pHostName, int pPort, ProxySettings pProxySettings)
        {
            HostName = pHostName;
            Port = pPort;
            // a host given with its scheme ("ws://host") is reached that way, any other host over TLS
            _Socket = new WebSocket((pHostName.Contains("://") ? pHostName : "wss://" + pHostName) + ":" + pPort + "/");
            _Socket.Log.Level = LogLevel.Fatal;
            if (_Socket.IsSecure)
            {
                _Socket.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls12;
                _Socket.SslConfiguration.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
            }
            if (pProxySettings != null && pProxySettings.Method == ProxyMethods.HTTP && !string.IsNullOrEmpty(pProxySettings.Host))
                _Socket.SetProxy("http://" + pProxySettings.Host + ":" + pProxySettings.Port, pProxySettings.User, pProxySettings.Password);
            _Socket.OnOpen += (sender, e) => connected?.Invoke(this);
            _Socket.OnMessage += (sender, e) =>
            {
                if (e.IsBinary)
                    dataReceived?.Invoke(this, e.RawData);
            };
            _Socket.OnClose += (sender, e) => disconnected?.Invoke(this);
            // websocket-sharp's own ConnectAsync uses delegate BeginInvoke, which .NET does not support
            var socket = _Socket;
            Task.Run(() => socket.Connect());
        }

        public void Send(byte[] pData)
        {
            if (_Socket != null && _Socket.ReadyState == WebSocketState.Open)
                _Socket.Send(pData);
        }

        public void Close()
        {
            if (_Socket != null && _Socket.ReadyState == WebSocketState.Open)
                _Socket.Close();
        }
    }
}
