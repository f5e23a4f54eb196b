using System;
using System.Collections.Generic;
using System.IO;
using SyncLib.Database;
using SyncLib.Messaging;
using SyncLib.Replica;
using SyncLib.Syncing;
using Xunit;

namespace SyncLib.Tests
{
    [Collection("server process")]
    public class SyncTests
    {
        private readonly ServerProcess _Server;

        public SyncTests(ServerProcess pServer)
        {
            _Server = pServer;
        }

        /// <summary>
        /// a folder replica and a client signed in under that replica's location ID, so the server
        /// ties the sync to the location
        /// </summary>
        private sealed class Location : IDisposable
        {
            public TestReplica Test { get; }
            public SyncClient Client { get; }

            public Location(ServerProcess pServer, string pAccount)
            {
                Test = new TestReplica("docs");
                Client = pServer.SignIn(pAccount, Test.Replica.LocationId);
            }

            /// <summary>
            /// a new SyncRun for each sync
            /// </summary>
            public SyncResult Sync() => new SyncRun(Test.Replica, Client).Run();

            public void Dispose()
            {
                Client.Close();
                Test.Dispose();
            }
        }

        /// <summary>
        /// shared by every test of the class, so the times it hands out only rise
        /// </summary>
        private static DateTime _Later = DateTime.UtcNow;

        /// <summary>
        /// A change of the same size is seen by its time, which counts in whole seconds: each changed file gets
        /// a time at least two seconds after any that an earlier change gave
        /// </summary>
        private static void Later(string pPath)
        {
            // e.g. with _Later at 10:00:05 and now 10:00:03 the file gets 10:00:07; with now at
            // 10:00:09 it gets 10:00:11
            _Later = new DateTime(Math.Max(_Later.Ticks, DateTime.UtcNow.Ticks)).AddSeconds(2);
            File.SetLastWriteTimeUtc(pPath, _Later);
        }

        private static byte[] RandomBytes(int pLength, int pSeed)
        {
            var bytes = new byte[pLength];
            new Random(pSeed).NextBytes(bytes);
            return bytes;
        }

        [Fact]
        public void FoldersAndTheWorkspaceKeepInStep()
        {
            using var alice = new Location(_Server, "alice");
            using var bob = new Location(_Server, "bob");
            alice.Test.Write("readme.txt", "hello");
            alice.Test.Write(Path.Combine("dir", "a.txt"), "a");
            alice.Test.Write(Path.Combine("dir", "sub", "b.txt"), "b");
            // 200,000 bytes from seed 1, so the same content can be made again below
            File.WriteAllBytes(alice.Test.Full("big.bin"), RandomBytes(200_000, 1));
            Directory.CreateDirectory(alice.Test.Full("empty"));
            // the folder is indexed without events, so the first run is a full sync
            alice.Test.Replica.IndexFullArchive();

            // the first sync of a filled folder into the empty workspace, then of the workspace into an empty folder
            var run = new SyncRun(alice.Test.Replica, alice.Client);
            Assert.Equal(SyncResult.Success, run.Run());
            Assert.Equal(SyncType.FullSync, run.SyncType);
            Assert.Equal(alice.Test.Content(), TestReplica.Content(_Server.Workspace));
            Assert.Equal(SyncResult.Success, bob.Sync());
            Assert.Equal(alice.Test.Content(), bob.Test.Content());
            // a full sync leaves no local events behind
            Assert.Empty(alice.Test.Replica.GetNewEvents());

            // changes made in one folder reach the other through the workspace
            alice.Test.Write(Path.Combine("dir", "new.txt"), "new");
            alice.Test.Write("readme.txt", "hello again");
            byte[] big = RandomBytes(200_000, 1);
            // 500 bytes at offset 100,000 replaced: the size stays 200,000, so only the time set
            // by Later shows the change
            Array.Copy(RandomBytes(500, 2), 0, big, 100_000, 500);
            File.WriteAllBytes(alice.Test.Full("big.bin"), big);
            Later(alice.Test.Full("big.bin"));
            File.Delete(alice.Test.Full(Path.Combine("dir", "a.txt")));
            alice.Test.Write(Path.Combine("newdir", "c.txt"), "c");
            // events as the client program records them, the new directory newdir listed before
            // its file
            alice.Test.Changed((Path.Combine("dir", "new.txt"), ReplicaEventType.New), ("readme.txt", ReplicaEventType.DataUpdated),
                ("big.bin", ReplicaEventType.DataUpdated), (Path.Combine("dir", "a.txt"), ReplicaEventType.Deleted),
                ("newdir", ReplicaEventType.New), (Path.Combine("newdir", "c.txt"), ReplicaEventType.New));
            // the empty directory is deleted after the first batch is recorded, in a batch of its
            // own
            Directory.Delete(alice.Test.Full("empty"));
            alice.Test.Changed(("empty", ReplicaEventType.Deleted));
            run = new SyncRun(alice.Test.Replica, alice.Client);
            Assert.Equal(SyncResult.Success, run.Run());
            // with recorded events the run is a path sync, not a full sync
            Assert.Equal(SyncType.PathSync, run.SyncType);
            Assert.Equal(alice.Test.Content(), TestReplica.Content(_Server.Workspace));
            Assert.Equal(SyncResult.Success, bob.Sync());
            Assert.Equal(alice.Test.Content(), bob.Test.Content());

            // and back, rsync on the way down
            big = File.ReadAllBytes(bob.Test.Full("big.bin"));
            Array.Copy(RandomBytes(500, 3), 0, big, 50_000, 500);
            File.WriteAllBytes(bob.Test.Full("big.bin"), big);
            Later(bob.Test.Full("big.bin"));
            Directory.Delete(bob.Test.Full("newdir"), true);
            bob.Test.Write(Path.Combine("dir", "sub", "d.txt"), "d");
            // a deleted directory is listed after the file it held
            bob.Test.Changed(("big.bin", ReplicaEventType.DataUpdated), (Path.Combine("newdir", "c.txt"), ReplicaEventType.Deleted),
                ("newdir", ReplicaEventType.Deleted), (Path.Combine("dir", "sub", "d.txt"), ReplicaEventType.New));
            Assert.Equal(SyncResult.Success, bob.Sync());
            Assert.Equal(SyncResult.Success, alice.Sync());
            Assert.Equal(bob.Test.Content(), alice.Test.Content());
            Assert.Equal(bob.Test.Content(), TestReplica.Content(_Server.Workspace));
            // the deletion of newdir must reach alice's folder, not just her archive
            Assert.False(Directory.Exists(alice.Test.Full("newdir")));

            // a file changed on both sides: the client that syncs wins
            bob.Test.Write("readme.txt", "bob's words");
            // bob's copy gets the later time, yet alice's copy, synced after bob's, ends in the
            // workspace: the order of syncs decides, not the times
            Later(bob.Test.Full("readme.txt"));
            bob.Test.Changed(("readme.txt", ReplicaEventType.DataUpdated));
            alice.Test.Write("readme.txt", "alice's words");
            alice.Test.Changed(("readme.txt", ReplicaEventType.DataUpdated));
            Assert.Equal(SyncResult.Success, bob.Sync());
            Assert.Equal(SyncResult.Success, alice.Sync());
            Assert.Equal("alice's words", File.ReadAllText(Path.Combine(_Server.Workspace, "readme.txt")));
            // bob's next sync takes alice's words over his own
            Assert.Equal(SyncResult.Success, bob.Sync());
            Assert.Equal("alice's words", File.ReadAllText(bob.Test.Full("readme.txt")));
        }

        [Fact]
        public void AFirstSyncWalksADirectoryBothSidesHold()
        {
            using var alice = new Location(_Server, "alice");
            using var bob = new Location(_Server, "bob");
            alice.Test.Write(Path.Combine("held", "b.txt"), "b");
            alice.Test.Write(Path.Combine("held", "deep", "d.txt"), "d");
            alice.Test.Replica.IndexFullArchive();
            Assert.Equal(SyncResult.Success, alice.Sync());
            // both sides hold "held": bob's first sync has to merge the workspace's content, down
            // to the nested folder, with his own file
            bob.Test.Write(Path.Combine("held", "own.txt"), "own");
            bob.Test.Replica.IndexFullArchive();

            var run = new SyncRun(bob.Test.Replica, bob.Client);
            Assert.Equal(SyncResult.Success, run.Run());
            Assert.Equal(SyncType.FullSync, run.SyncType);
            Assert.Equal("d", File.ReadAllText(bob.Test.Full(Path.Combine("held", "deep", "d.txt"))));
            Assert.Equal(bob.Test.Content(), TestReplica.Content(_Server.Workspace));
            Assert.Equal(SyncResult.Success, alice.Sync());
            Assert.Equal(bob.Test.Content(), alice.Test.Content());
            Assert.Equal("own", File.ReadAllText(alice.Test.Full(Path.Combine("held", "own.txt"))));
        }

        [Fact]
        public void AFileGoneBeforeItsUploadIsOneFailedPath()
        {
            using var alice = new Location(_Server, "alice");
            alice.Test.Write("kept.txt", "kept");
            alice.Test.Write("gone.txt", "gone");
            alice.Test.Changed(("kept.txt", ReplicaEventType.New), ("gone.txt", ReplicaEventType.New));
            // gone.txt is recorded as new and then removed before the run
            File.Delete(alice.Test.Full("gone.txt"));

            var run = new SyncRun(alice.Test.Replica, alice.Client);
            // the missing file counts as one failed path, and the run still uploads kept.txt
            Assert.Equal(SyncResult.PathsFailed, run.Run());
            Assert.Equal(1, run.FailedPaths);
            Assert.Equal("kept", File.ReadAllText(Path.Combine(_Server.Workspace, "kept.txt")));
        }

        [Fact]
        public void HighPriorityEventsAreSortedByTheirPaths()
        {
            ICompareEvent New(string pPath, NodeType pType) =>
                new CompareEvent(new Event(new ClientEventInfo(EventType.New, pType, pPath) { HighPriority = true }));
            var directory = New("hp", NodeType.Directory);
            var file = New(Path.Combine("hp", "f.txt"), NodeType.File);
            // given the file before its directory, the sort must put the directory first; it needs
            // neither argument of the comparer
            var sorted = new ReplicaComparer(null, null).SortEvents(new List<ICompareEvent> { file, directory });
            Assert.Equal(new[] { directory, file }, sorted);
        }

        [Fact]
        public void ASyncWithoutAccessIsRefused()
        {
            // carol has an account but no ACL on docs, so the sync is refused and nothing is
            // uploaded
            using var carol = new Location(_Server, "carol");
            carol.Test.Write("x.txt", "x");
            Assert.Equal(SyncResult.SyncNotAllowedByRemote, carol.Sync());
            Assert.False(File.Exists(Path.Combine(_Server.Workspace, "x.txt")));
        }
    }
}
