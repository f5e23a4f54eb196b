using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DB.Context;
using SyncLib.Database;
using SyncLib.Ioc;
using SyncLib.Replica;
using SyncLib.Utilities;

namespace SyncLib.Tests
{
    /// <summary>
    /// A folder replica over a new temp folder, built the way the programs build theirs
    /// </summary>
    internal sealed class TestReplica : IDisposable
    {
        /// <summary>
        /// the lock keeps parallel test classes from setting up the process-wide container twice
        /// </summary>
        private static readonly object _Setup = new object();
        private static bool _IsSetUp;

        public string Root { get; }
        public FolderReplica Replica { get; }

        /// <summary>The server's data folder of this test run</summary>
        public static string DataPath { get; } = Path.Combine(Path.GetTempPath(), "synclib-data-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The client program's container, with the server's DataOwnage database beside it
        /// </summary>
        public static void SetUpContainer()
        {
            lock (_Setup)
            {
                if (_IsSetUp)
                    return;
                SynclibContainer.Setup(() =>
                {
                    // the client program's container for the account "alice", with the server's
                    // data registered beside it so one process can hold both
                    var container = SynclibContainer.CreateContainer<ClientEventInfo>(new List<string> { "alice" });
                    SyncLib.Server.ServerProgram.RegisterServerData(container, new SyncLib.Server.ServerSettings { DataPath = DataPath });
                    return container;
                });
                _IsSetUp = true;
            }
        }

        public TestReplica(string pWorkspaceName = "ws", string pRoot = null)
        {
            SetUpContainer();
            // a new temp folder unless a root is given
            Root = pRoot ?? Path.Combine(Path.GetTempPath(), "synclib-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            // the replica's own folder holds the archive database and the temp files, and the
            // filter is given both
            string meta = Path.Combine(Root, ".synclib");
            Directory.CreateDirectory(meta);
            string archive = Path.Combine(meta, "archive.db");
            Replica = new FolderReplica(new LocalReplicaInitializer
            {
                LocationId = Guid.NewGuid(),
                Root = new DirectoryInfo(Root),
                WorkspaceName = pWorkspaceName,
                Info = new SqliteInfo(archive),
                Filter = new PathFilter(Root, meta, archive),
                TempDirectoryPath = meta
            });
        }

        public string Full(string pRelativePath) => Path.Combine(Root, pRelativePath);

        public string Write(string pRelativePath, string pContent)
        {
            string path = Full(pRelativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, pContent);
            return path;
        }

        /// <summary>
        /// Every node of the archive, walked level by level, as path to size (-1 for a directory)
        /// </summary>
        public SortedDictionary<string, long> ArchiveTree()
        {
            var tree = new SortedDictionary<string, long>();
            // a stack, so the walk goes depth first; the SortedDictionary makes the order of
            // visits irrelevant, and Add throws on a path met twice
            var paths = new Stack<string>(new[] { "" });
            while (paths.Count > 0)
            {
                foreach (var node in Replica.GetNodes(paths.Pop()))
                {
                    tree.Add(node.RelativePath, node.Type == NodeType.File ? ((IFileNode)node).Size : -1);
                    if (node.Type == NodeType.Directory)
                        paths.Push(node.RelativePath);
                }
            }
            return tree;
        }

        /// <summary>
        /// What the folder holds, leaving out the replica's own folder, in the form of ArchiveTree
        /// </summary>
        public SortedDictionary<string, long> FolderTree() =>
            Walk(Root, Replica.PathFilter, entry => File.Exists(entry) ? new FileInfo(entry).Length : -1);

        /// <summary>
        /// What a folder holds, as path to content hash ("" for a directory), leaving out what the filter leaves out
        /// </summary>
        public static SortedDictionary<string, string> Content(string pRoot, PathFilter pFilter = null) =>
            Walk(pRoot, pFilter, entry => File.Exists(entry) ? HashCalculator.CalculateHashForFile(entry) : "");

        private static SortedDictionary<string, T> Walk<T>(string pRoot, PathFilter pFilter, Func<string, T> pValue)
        {
            var tree = new SortedDictionary<string, T>();
            // AllDirectories also lists the directories themselves, so an empty folder shows up
            // with the empty value
            foreach (var entry in Directory.EnumerateFileSystemEntries(pRoot, "*", SearchOption.AllDirectories))
            {
                // entries for which the filter gives true are left out; cutting pRoot off and
                // normalizing leaves a path without a leading separator
                if (pFilter == null || !pFilter.Filter(entry, true))
                    tree.Add(PathHelper.NormalizeRelativePath(entry.Substring(pRoot.Length)), pValue(entry));
            }
            return tree;
        }

        public SortedDictionary<string, string> Content() => Content(Root, Replica.PathFilter);

        /// <summary>
        /// Records local changes as the client program does: events first, then the index, here at once
        /// the way the replica's index queue does it
        /// </summary>
        public void Changed(params (string Path, ReplicaEventType Type)[] pChanges)
        {
            // each event carries both the relative and the full path
            var events = pChanges.Select(c => (IReplicaEvent)new ReplicaEvent(c.Path, Full(c.Path), c.Type)).ToList();
            new EventHelper(Replica, Replica.DbInfo).CreateEvents(events);
            // the index runs after the events are written, on the path list PathOptimizer makes of
            // them
            Replica.Archive.StartIndex(PathOptimizer.optimizePaths(events));
        }

        public static void WaitFor(Func<bool> pCondition, int pSeconds = 20)
        {
            // polls every 50 ms and throws a TimeoutException once pSeconds (20 by default) have
            // passed
            var until = DateTime.Now.AddSeconds(pSeconds);
            while (!pCondition())
            {
                if (DateTime.Now > until)
                    throw new TimeoutException("Condition not met in " + pSeconds + " seconds");
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            Replica.Close(true);
        }
    }
}
