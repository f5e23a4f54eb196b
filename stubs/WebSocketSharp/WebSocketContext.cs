// Stand-in for the websocket-sharp types that SyncClient.cs and SyncServer.cs reach through SSLTcpLib's
// MessageHandler: its connection state and its context (the two ends of the connection).
using System.Net;

namespace WebSocketSharp
{
    public enum WebSocketState
    {
        Connecting = 0,
        Open = 1,
        Closing = 2,
        Closed = 3
    }
}

namespace WebSocketSharp.Server
{
    public class WebSocketContext
    {
        public IPEndPoint UserEndPoint { get; }

        public IPEndPoint ServerEndPoint { get; }

        public WebSocketContext(IPEndPoint pUserEndPoint, IPEndPoint pServerEndPoint)
        {
            UserEndPoint = pUserEndPoint;
            ServerEndPoint = pServerEndPoint;
        }
    }
}
