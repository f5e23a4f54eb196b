using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using log4net;
using SyncLib.Database;
using SyncLib.Replica;
using SyncLib.Syncing;
using Xunit;

namespace SyncLib.Tests
{
    public class ArchiveTests
    {
        [Fact]
        public void IndexingKeepsTheArchiveInLineWithTheFolder()
        {
            using var test = new TestReplica();
            test.Write("a.txt", "alpha");
            test.Write(Path.Combine("dir", "b.txt"), "beta");
            test.Write(Path.Combine("dir", "sub", "c.txt"), "gamma");
            Directory.CreateDirectory(test.Full("empty"));

            test.Replica.IndexFullArchive();
            // Six entries: a.txt, dir, dir/b.txt, dir/sub, dir/sub/c.txt and the empty folder.
            // Directories, empty ones included, are part of the tree.
            Assert.Equal(6, test.FolderTree().Count);
            Assert.Equal(test.FolderTree(), test.ArchiveTree());

            // added, changed and deleted, then a full index
            test.Write(Path.Combine("dir", "sub", "d.txt"), "delta");
            test.Write("a.txt", "alpha, longer");
            File.Delete(test.Full(Path.Combine("dir", "b.txt")));
            Directory.Delete(test.Full("empty"));
            test.Replica.IndexFullArchive();
            Assert.Equal(test.FolderTree(), test.ArchiveTree());

            // the same through the index queue
            test.Write(Path.Combine("new", "e.txt"), "epsilon");
            Directory.Delete(test.Full(Path.Combine("dir", "sub")), true);
            test.Write("a.txt", "a");
            // A new directory is queued ahead of its file, and a deleted directory stands for its
            // children too. A change to the replica's own archive database is queued as well, and
            // the trees are still expected to match.
            test.Replica.AddPathsToQueue(new List<IReplicaEvent>
            {
                new ReplicaEvent("new", test.Full("new"), ReplicaEventType.New),
                new ReplicaEvent(Path.Combine("new", "e.txt"), test.Full(Path.Combine("new", "e.txt")), ReplicaEventType.New),
                new ReplicaEvent(Path.Combine("dir", "sub"), test.Full(Path.Combine("dir", "sub")), ReplicaEventType.Deleted),
                new ReplicaEvent("a.txt", test.Full("a.txt"), ReplicaEventType.DataUpdated),
                new ReplicaEvent(Path.Combine(".synclib", "archive.db"), test.Full(Path.Combine(".synclib", "archive.db")), ReplicaEventType.DataUpdated)
            });
            // The queue is worked off apart from this call, so the test polls rather than
            // asserting at once.
            TestReplica.WaitFor(() => test.ArchiveTree().SequenceEqual(test.FolderTree()));
            // 1 matches the one-character content "a" written above, in place of the 13 characters
            // of "alpha, longer".
            Assert.Equal(1, test.ArchiveTree()["a.txt"]);

            // a directory replaced by a file of the same name
            Directory.Delete(test.Full("new"), true);
            // The path keeps its name but changes from directory to file, and the full index has
            // to swap the node's kind.
            test.Write("new", "now a file");
            test.Replica.IndexFullArchive();
            Assert.Equal(test.FolderTree(), test.ArchiveTree());
        }

        /// <summary>
        /// Feeds the changes to the helper in the given order and returns what was recorded. The
        /// order matters because the helper merges successive events of one path.
        /// </summary>
        private static List<Event> Events(TestReplica pTest, EventHelper pHelper, params (string Path, ReplicaEventType Type)[] pChanges)
        {
            foreach (var change in pChanges)
                pHelper.CreateEvent(new ReplicaEvent(change.Path, pTest.Full(change.Path), change.Type));
            return pTest.Replica.GetNewEvents();
        }

        [Fact]
        public void EventHelperMergesTheEventsOfOnePath()
        {
            using var test = new TestReplica();
            test.Write("kept.txt", "x");
            test.Write("gone.txt", "x");
            test.Write("new.txt", "x");
            test.Replica.IndexFullArchive();
            // The full index comes first, so kept.txt and gone.txt are already in the archive when
            // their events arrive.
            var helper = new EventHelper(test.Replica, test.Replica.DbInfo);

            // New then Deleted leaves no event
            var events = Events(test, helper, ("new.txt", ReplicaEventType.New), ("new.txt", ReplicaEventType.Deleted));
            Assert.Empty(events);

            // Deleted then New on a file gives DataUpdated
            events = Events(test, helper, ("gone.txt", ReplicaEventType.Deleted), ("gone.txt", ReplicaEventType.New));
            Assert.Equal(EventType.DataUpdated, Assert.Single(events).GetEventType());
            // Events are cleared between cases so each Assert.Single sees only that case's events.
            test.Replica.ClearEvents();

            // DataUpdated after New keeps New
            test.Write("fresh.txt", "x");
            events = Events(test, helper, ("fresh.txt", ReplicaEventType.New), ("fresh.txt", ReplicaEventType.DataUpdated));
            var @event = Assert.Single(events);
            Assert.Equal(EventType.New, @event.GetEventType());
            Assert.Equal(SyncStatus.ToSync, @event.GetSyncStatus());
            Assert.Equal(SyncPathType.LocalChange, @event.GetSyncType());
            test.Replica.ClearEvents();

            // PropertiesUpdated after DataUpdated keeps DataUpdated
            events = Events(test, helper, ("kept.txt", ReplicaEventType.DataUpdated), ("kept.txt", ReplicaEventType.PropertiesUpdated));
            Assert.Equal(EventType.DataUpdated, Assert.Single(events).GetEventType());
        }

        [Fact]
        public void FullSyncIsRequiredWithoutARecentSync()
        {
            using var test = new TestReplica();
            var timers = test.Replica.SyncTimers;

            // A replica with no stored sync times needs a full sync, for the initial sync.
            var result = test.Replica.FullSyncRequired();
            Assert.True(result.Item1);
            Assert.Contains("initial sync", result.Item2);

            // The last sync was 30 days and one minute ago, which is past the 30-day limit.
            timers.LastSyncDstampFromDatabase = DateTime.Now.AddDays(-30).AddMinutes(-1);
            timers.LastFullSyncDstampFromDatabase = DateTime.Now.AddDays(-30);
            result = test.Replica.FullSyncRequired();
            Assert.True(result.Item1);
            Assert.Contains("30 days", result.Item2);

            // A recent sync is enough, even though the last full sync is still 30 days old.
            timers.LastSyncDstampFromDatabase = DateTime.Now.AddMinutes(-1);
            Assert.False(test.Replica.FullSyncRequired().Item1);
        }

        [Fact]
        public void SyncTimersAreKeptInTheArchive()
        {
            using var test = new TestReplica();
            var sync = new DateTime(2026, 3, 4, 5, 6, 7);
            var full = new DateTime(2026, 2, 1, 0, 0, 1);
            test.Replica.SyncTimers.LastSyncDstampFromDatabase = sync;
            test.Replica.SyncTimers.LastFullSyncDstampFromDatabase = full;

            // A second component over the same database reads what the first wrote, so the values
            // are stored and not just held in memory.
            var readBack = new SyncTimerComponent(LogManager.GetLogger(typeof(ArchiveTests)), test.Replica.DbInfo);
            Assert.Equal(sync, readBack.LastSyncDstampFromDatabase);
            Assert.Equal(full, readBack.LastFullSyncDstampFromDatabase);

            readBack.LastSyncDstampFromDatabase = sync.AddDays(1);
            // A write through the second component is seen by the first, so neither keeps a stale
            // copy.
            Assert.Equal(sync.AddDays(1), test.Replica.SyncTimers.LastSyncDstampFromDatabase);
        }
    }
}
