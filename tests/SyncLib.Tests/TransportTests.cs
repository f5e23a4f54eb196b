using System;
using System.Linq;
using System.Threading.Tasks;
using SyncLib.Messaging;
using SyncLib.Messaging.Enum;
using Xunit;
using Req = SyncLib.Messaging.Messages.Request;
using Res = SyncLib.Messaging.Messages.Response;

namespace SyncLib.Tests
{
    /// <summary>
    /// Tests in this collection share one ServerFixture, and xUnit runs them one after another, so
    /// server state such as the client list carries between them.
    /// </summary>
    [Collection("server")]
    public class TransportTests
    {
        private readonly ServerFixture _Server;

        public TransportTests(ServerFixture pServer)
        {
            _Server = pServer;
        }

        private static SyncClient OnServer(string pLocationId)
        {
            // ClientInfo stays null until the client has identified itself, so those entries are
            // skipped.
            return SyncServer._lstClients.Cast<SyncClient>().FirstOrDefault(c => c.ClientInfo != null && c.ClientInfo.ID == pLocationId);
        }

        [Fact]
        public void AClientConnectsPingsAndCloses()
        {
            string locationId = Guid.NewGuid().ToString();
            bool connected = false;
            var client = new SyncClient();
            client.connected += c => connected = true;
            client.ConnectAsync("127.0.0.1", _Server.Settings.SyncPort, new ClientInfo(locationId, new Version(2, 1), LocationType.Desktop, "desk"), null);
            TestReplica.WaitFor(() => connected && client.Status == ConnectionStatus.Connected);

            var onServer = OnServer(locationId);
            Assert.NotNull(onServer);
            Assert.Equal("desk", onServer.ClientInfo.Name);
            Assert.Equal(new Version(2, 1), onServer.ClientInfo.Version);
            Assert.Equal(Guid.Parse(locationId), onServer.ID);

            var ping = new Req.Ping();
            var pong = client.Request<Res.Pong>(ping).Result;
            Assert.Equal(ping.ID, pong.ID);
            Assert.Equal(ResponseCode.Success, pong.Status);

            bool disconnected = false;
            client.disconnected += c => disconnected = true;
            client.Close();
            // Waiting until the server has dropped the client keeps it from still being listed
            // when the same location id reconnects below.
            TestReplica.WaitFor(() => disconnected && OnServer(locationId) == null);
            Assert.Equal(ConnectionStatus.Disconnected, client.Status);

            // a second connection with the same location id closes the first
            var first = _Server.Connect(locationId);
            var second = _Server.Connect(locationId);
            TestReplica.WaitFor(() => first.Status == ConnectionStatus.Disconnected);
            Assert.Equal(ConnectionStatus.Connected, second.Status);
            second.Close();

            // a server that does not answer the Ident: the client closes instead of counting itself connected
            var silent = new SSLTcpLib.Server.SSLTcpServer(System.Net.IPAddress.Loopback, 0);
            silent.Start();
            connected = false;
            client = new SyncClient();
            client.connected += c => connected = true;
            client.ConnectAsync("ws://127.0.0.1", silent.Port, new ClientInfo(Guid.NewGuid().ToString(), new Version(1, 0), LocationType.Desktop, "desk"), null);
            // A longer wait, since the client must give up on the unanswered Ident before it
            // disconnects.
            TestReplica.WaitFor(() => client.Status == ConnectionStatus.Disconnected, 30);
            Assert.False(connected);
            silent.Stop();
        }

        [Fact]
        public void MessagesReachTheirActionsAndFailuresComeBack()
        {
            var client = _Server.Connect();
            var started = DateTime.Now;
            // Wait() wraps the SyncException in an AggregateException, hence InnerException.
            var failure = Assert.Throws<AggregateException>(() => client.Request<Res.SyncAllowed>(new Req.SyncAllowed(Guid.NewGuid(), "ws")).Wait());
            Assert.Equal(ResponseCode.Error, Assert.IsType<SyncException>(failure.InnerException).Code);
            // The failure has to arrive as an answer, not as a request timeout.
            Assert.True(DateTime.Now - started < TimeSpan.FromSeconds(10));

            // a failing action answers with the code of its failure
            failure = Assert.Throws<AggregateException>(() => client.Request<Res.GetNode>(new Req.GetNode(Guid.NewGuid(), "a.txt", "docs")).Wait());
            Assert.Equal(ResponseCode.SyncNotFound, Assert.IsType<SyncException>(failure.InnerException).Code);

            client.Close();
        }

        [Fact]
        public void AMessageLargerThanAChunkCrossesBothWaysWhole()
        {
            // a 12 MB notification, larger than the 10 MB file chunks, from the client to its action on the server
            string text = new string('x', 12_000_000) + Guid.NewGuid();
            string locationId = Guid.NewGuid().ToString();
            SyncLib.Messaging.Messages.Message received = null;
            var client = ServerFixture.Connect("127.0.0.1", _Server.Settings.SyncPort, new ClientInfo(locationId, new Version(1, 0), LocationType.Desktop, "big"), (c, m) => received = m);
            var log = new log4net.Appender.MemoryAppender();
            var repository = (log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository(typeof(TransportTests).Assembly);
            repository.Root.AddAppender(log);
            // Without Configured set, log4net does not deliver events to the appender.
            repository.Configured = true;
            client.Notify(new SyncLib.Messaging.Messages.Notification.Info(text));
            TestReplica.WaitFor(() => log.GetEvents().Any(e => e.RenderedMessage == text));
            // Removed so that later tests do not keep collecting into this appender.
            repository.Root.RemoveAppender(log);

            // and back from the server's side of the connection to the client
            OnServer(locationId).Notify(new SyncLib.Messaging.Messages.Notification.Info(text));
            TestReplica.WaitFor(() => received is SyncLib.Messaging.Messages.Notification.Info info && info.Message == text);
            client.Close();
        }
    }
}
