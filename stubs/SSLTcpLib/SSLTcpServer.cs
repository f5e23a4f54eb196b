// Stand-in for the SSLTcpLib transport (not served by any registry), written over .NET's own System.Net.WebSockets:
// a TCP listener (TLS with a PKCS#12 certificate, or plain) that answers the WebSocket upgrade itself and whose
// connections are MessageHandler sessions; a whole message is read before it is handed on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using WebSocketContext = WebSocketSharp.Server.WebSocketContext;

namespace SSLTcpLib.Server
{
    public delegate void ClientConnected(MessageHandler pClient);

    public delegate void ClientDisconnected(MessageHandler pClient);

    public delegate void DataReceived(MessageHandler pClient, byte[] pData);

    public class MessageHandler
    {
        private readonly TcpClient _TcpClient;
        private readonly WebSocket _Socket;
        private readonly object _SendLock = new object();

        public string ID { get; } = Guid.NewGuid().ToString("N");

        public WebSocketContext Context { get; }

        public WebSocketSharp.WebSocketState State
        {
            get
            {
                switch (_Socket.State)
                {
                    case WebSocketState.None:
                    case WebSocketState.Connecting: return WebSocketSharp.WebSocketState.Connecting;
                    case WebSocketState.Open: return WebSocketSharp.WebSocketState.Open;
                    case WebSocketState.CloseSent:
                    case WebSocketState.CloseReceived: return WebSocketSharp.WebSocketState.Closing;
                    default: return WebSocketSharp.WebSocketState.Closed;
                }
            }
        }

        public event DataReceived dataReceived;

        public event ClientDisconnected clientDisconnected;

        internal MessageHandler(TcpClient pTcpClient, WebSocket pSocket)
        {
            _TcpClient = pTcpClient;
            _Socket = pSocket;
            Context = new WebSocketContext((IPEndPoint)pTcpClient.Client.RemoteEndPoint, (IPEndPoint)pTcpClient.Client.LocalEndPoint);
        }

        internal async Task Receive()
        {
            try
            {
                await SSLTcpLib.WebSocketReader.ReadMessages(_Socket, pData => dataReceived?.Invoke(this, pData));
                if (_Socket.State == WebSocketState.CloseReceived)
                    await _Socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", default);
            }
            catch (Exception)
            {
                // the connection broke off: it ends below like a closed one
            }
            Close();
            clientDisconnected?.Invoke(this);
        }

        public void Send(byte[] pData)
        {
            try
            {
                lock (_SendLock)
                {
                    if (_Socket.State == WebSocketState.Open)
                        _Socket.SendAsync(pData, WebSocketMessageType.Binary, true, default).GetAwaiter().GetResult();
                }
            }
            catch (Exception)
            {
                // a connection that broke off while sending ends in Receive
                Close();
            }
        }

        public void Close()
        {
            _Socket.Abort();
            _TcpClient.Dispose();
        }
    }

    public class SSLTcpServer
    {
        private readonly TcpListener _Listener;
        private readonly X509Certificate2 _Certificate;
        private readonly List<MessageHandler> _Connections = new List<MessageHandler>();

        public event ClientConnected clientConnected;

        public int Port { get { return ((IPEndPoint)_Listener.LocalEndpoint).Port; } }

        public SSLTcpServer(IPAddress pAddress, int pPort, string pCertPath, string pCertPassword) : this(pAddress, pPort)
        {
            _Certificate = X509CertificateLoader.LoadPkcs12FromFile(pCertPath, pCertPassword);
        }

        public SSLTcpServer(IPAddress pAddress, int pPort)
        {
            _Listener = new TcpListener(pAddress, pPort);
        }

        public void Start()
        {
            _Listener.Start();
            Task.Run(Accept);
        }

        private async Task Accept()
        {
            while (true)
            {
                TcpClient tcpClient;
                try
                {
                    tcpClient = await _Listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                _ = Task.Run(() => Open(tcpClient));
            }
        }

        private async Task Open(TcpClient pTcpClient)
        {
            MessageHandler handler;
            try
            {
                Stream stream = pTcpClient.GetStream();
                if (_Certificate != null)
                {
                    var ssl = new SslStream(stream);
                    await ssl.AuthenticateAsServerAsync(_Certificate, false, SslProtocols.Tls12, false);
                    stream = ssl;
                }
                await Upgrade(stream);
                handler = new MessageHandler(pTcpClient, WebSocket.CreateFromStream(stream, true, null, TimeSpan.FromSeconds(30)));
            }
            catch (Exception)
            {
                pTcpClient.Dispose();
                return;
            }
            lock (_Connections)
                _Connections.Add(handler);
            handler.clientDisconnected += pClient => { lock (_Connections) _Connections.Remove(pClient); };
            clientConnected?.Invoke(handler);
            await handler.Receive();
        }

        /// <summary>
        /// Reads the HTTP upgrade request and answers it with the WebSocket accept key
        /// </summary>
        private static async Task Upgrade(Stream pStream)
        {
            var request = new StringBuilder();
            var one = new byte[1];
            while (!request.ToString().EndsWith("\r\n\r\n"))
            {
                if (await pStream.ReadAsync(one, 0, 1) == 0)
                    throw new IOException("No WebSocket upgrade request");
                request.Append((char)one[0]);
            }
            string key = null;
            foreach (var line in request.ToString().Split("\r\n"))
            {
                if (line.StartsWith("Sec-WebSocket-Key:", StringComparison.OrdinalIgnoreCase))
                    key = line.Substring(line.IndexOf(':') + 1).Trim();
            }
            if (key == null)
                throw new IOException("No WebSocket key in the upgrade request");
            string accept = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
            byte[] response = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
            await pStream.WriteAsync(response, 0, response.Length);
            await pStream.FlushAsync();
        }

        public void Stop()
        {
            _Listener.Stop();
            List<MessageHandler> connections;
            lock (_Connections)
                connections = new List<MessageHandler>(_Connections);
            foreach (var connection in connections)
                connection.Close();
        }
    }
}

namespace SSLTcpLib
{
    /// <summary>
    /// Reads whole messages off a WebSocket until it is closed; binary ones are handed on
    /// </summary>
    internal static class WebSocketReader
    {
        public static async Task ReadMessages(WebSocket pSocket, Action<byte[]> pOnMessage)
        {
            var buffer = new byte[64 * 1024];
            var message = new MemoryStream();
            while (pSocket.State == WebSocketState.Open)
            {
                var result = await pSocket.ReceiveAsync(new ArraySegment<byte>(buffer), default);
                if (result.MessageType == WebSocketMessageType.Close)
                    return;
                message.Write(buffer, 0, result.Count);
                if (!result.EndOfMessage)
                    continue;
                if (result.MessageType == WebSocketMessageType.Binary)
                    pOnMessage(message.ToArray());
                message.SetLength(0);
            }
        }
    }
}
