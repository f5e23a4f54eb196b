// Stand-in for the SSLTcpLib transport (not served by any registry), written over .NET's own ClientWebSocket:
// a TLS client connection that accepts the server's self-signed certificate; a whole message is read before it is handed on.
using System;
using System.Net;
using System.Net.WebSockets;
using System.Threading.Tasks;
using ProxyMethods = WebSocketSharp.ProxyMethods;
using ProxySettings = WebSocketSharp.ProxySettings;

namespace SSLTcpLib.Client
{
    public delegate void ClientConnected(SSLTcpClient pClient);

    public delegate void ClientDisconnected(SSLTcpClient pClient);

    public delegate void DataReceived(SSLTcpClient pClient, byte[] pData);

    public class SSLTcpClient
    {
        private ClientWebSocket _Socket;
        private readonly object _SendLock = new object();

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
            var uri = new Uri((pHostName.Contains("://") ? pHostName : "wss://" + pHostName) + ":" + pPort + "/");
            var socket = _Socket = new ClientWebSocket();
            socket.Options.RemoteCertificateValidationCallback = (sender, certificate, chain, errors) => true;
            if (pProxySettings != null && pProxySettings.Method == ProxyMethods.HTTP && !string.IsNullOrEmpty(pProxySettings.Host))
                socket.Options.Proxy = new WebProxy(pProxySettings.Host, pProxySettings.Port) { Credentials = new NetworkCredential(pProxySettings.User, pProxySettings.Password) };
            Task.Run(async () =>
            {
                try
                {
                    await socket.ConnectAsync(uri, default);
                    connected?.Invoke(this);
                    await WebSocketReader.ReadMessages(socket, pData => dataReceived?.Invoke(this, pData));
                    if (socket.State == WebSocketState.CloseReceived)
                        await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", default);
                }
                catch (Exception)
                {
                    // no connection, or it broke off: it ends below like a closed one
                }
                socket.Abort();
                disconnected?.Invoke(this);
            });
        }

        public void Send(byte[] pData)
        {
            try
            {
                lock (_SendLock)
                {
                    if (_Socket != null && _Socket.State == WebSocketState.Open)
                        _Socket.SendAsync(pData, WebSocketMessageType.Binary, true, default).GetAwaiter().GetResult();
                }
            }
            catch (Exception)
            {
                // a connection that broke off while sending ends in the read loop
                _Socket.Abort();
            }
        }

        public void Close()
        {
            lock (_SendLock)
            {
                if (_Socket != null && _Socket.State == WebSocketState.Open)
                    _Socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", default).Wait();
            }
        }
    }
}
