using System;
using System.Collections.Generic;
using System.IO;
using SyncLib;
using SyncLib.Database;
using SyncLib.Messaging.Enum;
using SyncLib.Messaging.Messages;
using SyncLib.Node;
using Xunit;
using Req = SyncLib.Messaging.Messages.Request;
using Res = SyncLib.Messaging.Messages.Response;

namespace SyncLib.Tests
{
    public class MessageProtocolTests
    {
        /// <summary>
        /// serializes the message and parses it back: the first byte must be the type and the
        /// second the name, and the copy must be of the same class with the same ID, TaskID and
        /// type
        /// </summary>
        private static T RoundTrip<T>(T pMessage) where T : Message
        {
            byte[] bytes = pMessage.GetBytes();
            Assert.Equal((byte)pMessage.Type, bytes[0]);
            Assert.Equal((byte)pMessage.Name, bytes[1]);
            var copy = Assert.IsType<T>(MessageFactory.Create(bytes));
            Assert.Equal(pMessage.ID, copy.ID);
            Assert.Equal(pMessage.TaskID, copy.TaskID);
            Assert.Equal(pMessage.Type, copy.Type);
            return copy;
        }

        [Fact]
        public void RequestCarryingAFileNodeRoundTrips()
        {
            var node = new RemoteFileNode(null)
            {
                Path = "/data/dir/file.txt",
                RelativePath = "dir/file.txt",
                ParentPath = "dir",
                Size = 1234,
                CreationTimeUtc = 1000,
                LastWriteTimeUtc = 2000,
                Hash = "abc",
                ReadOnly = true
            };
            // the relative path, size, write time, hash and read-only flag must all survive the
            // bytes
            var copy = RoundTrip(new Req.AddFile(Guid.NewGuid(), node, "ws"));
            Assert.Equal("ws", copy.WorkspaceName);
            Assert.Equal(node.RelativePath, copy.Node.RelativePath);
            Assert.Equal(node.Size, copy.Node.Size);
            Assert.Equal(node.LastWriteTimeUtc, copy.Node.LastWriteTimeUtc);
            Assert.Equal(node.Hash, copy.Node.Hash);
            Assert.True(copy.Node.ReadOnly);
            Assert.Equal(NodeType.File, copy.Node.Type);
            Assert.True(copy.Node.Equals((IFileNode)node));

            // listed in a response the node keeps its parent; the same node elsewhere is equal and hashes alike
            var listed = RoundTrip(new Res.GetNodes(Guid.NewGuid(), ResponseCode.Success, new List<INodeInfo> { node }));
            Assert.Equal("dir", Assert.Single(listed.Nodes).ParentPath);
            // elsewhere differs from node only in its absolute Path, so equality and the hash code
            // must leave Path out
            var elsewhere = new RemoteFileNode(node) { Path = "/other/dir/file.txt" };
            Assert.True(new HashSet<IFileNode> { node }.Contains(elsewhere));
        }

        [Fact]
        public void ResponseCarryingAListRoundTrips()
        {
            var events = new List<Event>
            {
                new Event(new ClientEventInfo(EventType.New, NodeType.Directory, PathHelperTests.Rel("a", "b"))
                    { SyncDirection = SyncDirection.ClientToServer }),
                new Event(new ServerEventInfo(EventType.Deleted, NodeType.File, "c.txt") { WorkspaceName = "ws" })
            };
            var response = new Res.GetNewEvents(Guid.NewGuid(), ResponseCode.Success, events)
            {
                TaskID = Guid.NewGuid(),
                SyncDstamp = new DateTime(2026, 1, 2, 3, 4, 5)
            };
            var copy = RoundTrip(response);
            Assert.Equal(ResponseCode.Success, copy.Status);
            Assert.Equal(response.SyncDstamp, copy.SyncDstamp);
            // the lists are compared element by element with the events' own Equals
            Assert.Equal(events, copy.Events);
            // the parent of the first event is taken from a path joined with the platform
            // separator
            Assert.Equal("a", copy.Events[0].Parent);
            Assert.Equal("ws", copy.Events[1].WorkspaceName);
        }

        [Fact]
        public void NotificationAndSubscriptionRoundTrip()
        {
            var info = RoundTrip(new SyncLib.Messaging.Messages.Notification.Info("hello"));
            Assert.Equal("hello", info.Message);

            var subscribe = RoundTrip(new SyncLib.Messaging.Messages.Events.Subscribe.WorkspaceUpdated("ws", "dir"));
            Assert.Equal(MessageType.Subscribe, subscribe.Type);
            Assert.Equal("ws", subscribe.WorkspaceName);
            Assert.Equal("dir", subscribe.Path);
        }

        [Fact]
        public void UnknownMessageGivesNull()
        {
            // a real type and name with an empty JSON body: the factory is expected to give null
            // for this pair, not throw
            Assert.Null(MessageFactory.Create(new byte[] { (byte)MessageType.Request, (byte)MessageName.StartProxyTask, (byte)'{', (byte)'}' }));
        }
    }
}
