using System;
using System.Collections.Concurrent;
using System.Threading;
using SyncLib.Messaging;
using SyncLib.Messaging.Enum;
using SyncLib.Messaging.Messages;
using Xunit;
using Event = SyncLib.Messaging.Messages.Events.Event;
using Req = SyncLib.Messaging.Messages.Request;
using Res = SyncLib.Messaging.Messages.Response;
using Subscribe = SyncLib.Messaging.Messages.Events.Subscribe;

namespace SyncLib.Tests
{
    [Collection("server")]
    public class SubscriptionTests
    {
        private readonly ServerFixture _Server;

        public SubscriptionTests(ServerFixture pServer)
        {
            _Server = pServer;
        }

        /// <summary>
        /// subscribes to the whole workspace (path "") and gives only the status
        /// </summary>
        private static ResponseCode Subscribe(SyncClient pClient, string pWorkspace) =>
            pClient.Subscribe(new Subscribe.WorkspaceUpdated(pWorkspace, "")).Result.Status;

        /// <summary>
        /// the server runs in this process, so its handler's subscriptions can be read directly,
        /// joined so that Contains can look for a client ID
        /// </summary>
        private static string Subscriptions() =>
            string.Join(Environment.NewLine, SubscriptionHandler.GetHandler<SyncLib.Messaging.Messages.Events.Handlers.WorkspaceUpdatedHandler>(MessageName.WorkspaceUpdated).Info());

        private static ConcurrentQueue<Event.WorkspaceUpdated> Received(SyncClient pClient)
        {
            var received = new ConcurrentQueue<Event.WorkspaceUpdated>();
            // only events that arrive after this handler is attached are collected
            pClient.messageReceived += (client, message) =>
            {
                if (message is Event.WorkspaceUpdated updated)
                    received.Enqueue(updated);
            };
            return received;
        }

        [Fact]
        public void SignInWithAWrongTokenFails()
        {
            var client = _Server.Connect();
            // Wait wraps the server's refusal in an AggregateException around a SyncException
            var failure = Assert.Throws<AggregateException>(() => client.Request<Res.ACK>(new Req.Auth("alice", "wrong")).Wait());
            Assert.Equal(ResponseCode.AuthenticationFailed, Assert.IsType<SyncException>(failure.InnerException).Code);
            // after the failed sign-in the client is still not signed in, so it cannot subscribe
            Assert.Equal(ResponseCode.Error, Subscribe(client, "docs"));
            client.Close();
        }

        [Fact]
        public void SubscribersAreNotifiedUntilTheyLeave()
        {
            var alice = _Server.Connect();
            // no subscription before signing in, and none to "other", for which alice has no ACL
            Assert.Equal(ResponseCode.Error, Subscribe(alice, "docs"));
            alice.Request<Res.ACK>(new Req.Auth("alice", "alice-token")).Wait();
            Assert.Equal(ResponseCode.Error, Subscribe(alice, "other"));
            Assert.Equal(ResponseCode.Success, Subscribe(alice, "docs"));
            var bob = _Server.SignIn("bob");
            Assert.Equal(ResponseCode.Success, Subscribe(bob, "docs"));
            var aliceEvents = Received(alice);
            var bobEvents = Received(bob);

            // an event from the notification port reaches every subscriber but the location it names
            var notifier = _Server.Connect(pNotification: true);
            // the event names bob's location as its source, so bob must not get it
            notifier.raiseEvent(new Event.WorkspaceUpdated("docs", "", bob.ClientInfo.ID));
            TestReplica.WaitFor(() => aliceEvents.Count == 1);
            Assert.Equal("docs", Assert.Single(aliceEvents).WorkspaceName);
            // an absence cannot be waited for; 300 ms gives a stray event time to arrive
            Thread.Sleep(300);
            Assert.Empty(bobEvents);

            // after Logout, and after a disconnect (of a client signed in with two accounts), no more events
            alice.Request<Res.ACK>(new Req.Logout("alice")).Wait();
            // a client signed in as alice and then as bob; its disconnect must drop its
            // subscription all the same
            var carol = ServerFixture.Authenticate(_Server.SignIn("alice"), "bob");
            Assert.Equal(ResponseCode.Success, Subscribe(carol, "docs"));
            carol.Close();
            // subscriptions go after a disconnect without the client waiting, hence the poll
            TestReplica.WaitFor(() => !Subscriptions().Contains(carol.ClientInfo.ID));
            Assert.DoesNotContain(alice.ClientInfo.ID, Subscriptions());
            Assert.Contains(bob.ClientInfo.ID, Subscriptions());
            // "elsewhere" names no connected client, so every subscriber left, now only bob, gets
            // it
            notifier.raiseEvent(new Event.WorkspaceUpdated("docs", "", "elsewhere"));
            TestReplica.WaitFor(() => bobEvents.Count == 1);
            Thread.Sleep(300);
            Assert.Single(aliceEvents);
            Assert.Equal(ResponseCode.Success, bob.UnSubscribe(new SyncLib.Messaging.Messages.Events.UnSubscribe.WorkspaceUpdated("docs", "")).Result.Status);
            Assert.DoesNotContain(bob.ClientInfo.ID, Subscriptions());
            bob.Close();
            alice.Close();
            notifier.Close();
        }
    }
}
