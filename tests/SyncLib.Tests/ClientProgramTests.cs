using System;
using System.Diagnostics;
using System.IO;
using SyncLib.Client;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SyncLib.Tests
{
    /// <summary>
    /// Tests in this collection share one ServerProcess passed to the constructor. With
    /// parallelization switched off for the assembly, they run one at a time against the same
    /// workspace.
    /// </summary>
    [Collection("server process")]
    public class ClientProgramTests
    {
        private readonly ServerProcess _Server;

        public ClientProgramTests(ServerProcess pServer)
        {
            _Server = pServer;
        }

        /// <summary>
        /// The token is always the account name plus "-token".
        /// ARefusedStartSaysWhyAndExitsWithAnError relies on any other token being refused.
        /// </summary>
        private SyncFolder Start(string pAccount, string pFolder) =>
            new SyncFolder("127.0.0.1", _Server.Settings.SyncPort, "docs", pFolder, pAccount, pAccount + "-token");

        /// <summary>
        /// A new GUID per call keeps folders from different tests and runs apart.
        /// </summary>
        private static string NewFolder(string pName) => Path.Combine(Path.GetTempPath(), "synclib-" + pName + "-" + Guid.NewGuid().ToString("N"));

        [Fact]
        public void ChangesInOneFolderReachTheOther()
        {
            string one = NewFolder("one");
            string two = NewFolder("two");
            using var first = Start("alice", one);
            using var second = Start("bob", two);
            // Both clients must have finished a sync before files change, so the changes below are
            // picked up by running clients and not by an initial sync.
            TestReplica.WaitFor(() => first.LastResult != null && second.LastResult != null, 60);

            string source = Path.Combine(one, "notes", "todo.txt");
            string copy = Path.Combine(two, "notes", "todo.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(source));
            File.WriteAllText(source, "buy milk");
            TestReplica.WaitFor(() => File.Exists(copy) && File.ReadAllText(copy) == "buy milk", 60);

            File.WriteAllText(source, "buy milk and bread");
            TestReplica.WaitFor(() => File.ReadAllText(copy) == "buy milk and bread", 60);

            File.Delete(source);
            TestReplica.WaitFor(() => !File.Exists(copy), 60);
            // Deleting the last file leaves its folder in place on the other side.
            Assert.True(Directory.Exists(Path.Combine(two, "notes")));
        }

        [Fact]
        public void ChangesMadeAtOnceInBothFoldersAreAllKept()
        {
            string one = NewFolder("one");
            string two = NewFolder("two");
            using var first = Start("alice", one);
            using var second = Start("bob", two);
            TestReplica.WaitFor(() => first.LastResult != null && second.LastResult != null, 60);
            // same.txt has to exist in both folders first, so the edits below are a conflict and
            // not two additions.
            File.WriteAllText(Path.Combine(one, "same.txt"), "before");
            TestReplica.WaitFor(() => File.Exists(Path.Combine(two, "same.txt")), 60);

            // each folder syncs its own changes at the same moment; the same file changed in both is a conflict
            // that the later sync solves for its client
            File.WriteAllText(Path.Combine(one, "from-one.txt"), "one");
            File.WriteAllText(Path.Combine(one, "same.txt"), "from one");
            File.WriteAllText(Path.Combine(two, "from-two.txt"), "two");
            File.WriteAllText(Path.Combine(two, "same.txt"), "from two!");
            TestReplica.WaitFor(() => File.Exists(Path.Combine(one, "from-two.txt")) && File.Exists(Path.Combine(two, "from-one.txt")), 60);
            // Which edit wins is not fixed here. Both folders only have to end up with the server
            // workspace's copy.
            string workspace = Path.Combine(_Server.Workspace, "same.txt");
            TestReplica.WaitFor(() => File.ReadAllText(Path.Combine(one, "same.txt")) == File.ReadAllText(workspace)
                && File.ReadAllText(Path.Combine(two, "same.txt")) == File.ReadAllText(workspace), 60);
        }

        [Fact]
        public void ChangesMadeWhileStoppedAreSyncedOnTheNextStart()
        {
            string folder = NewFolder("offline");
            Directory.CreateDirectory(folder);
            // The server workspace is shared by all tests, so unique names keep files from earlier
            // tests or runs from satisfying the checks.
            string edited = "edited-" + Guid.NewGuid().ToString("N") + ".txt", deleted = "deleted-" + Guid.NewGuid().ToString("N") + ".txt";
            File.WriteAllText(Path.Combine(folder, edited), "first");
            File.WriteAllText(Path.Combine(folder, deleted), "gone soon");
            // The first run waits until the file to be deleted has reached the server, so that
            // deleting it while stopped is a real change. Disposing the client stops it.
            using (var client = Start("alice", folder))
                TestReplica.WaitFor(() => client.LastResult != null && File.Exists(Path.Combine(_Server.Workspace, deleted)), 60);

            string added = Path.Combine("new-" + Guid.NewGuid().ToString("N"), "offline.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, added)));
            File.WriteAllText(Path.Combine(folder, added), "made while stopped");
            File.WriteAllText(Path.Combine(folder, edited), "edited while stopped");
            File.Delete(Path.Combine(folder, deleted));
            using (Start("alice", folder))
                TestReplica.WaitFor(() => File.Exists(Path.Combine(_Server.Workspace, added)) && !File.Exists(Path.Combine(_Server.Workspace, deleted))
                    && File.ReadAllText(Path.Combine(_Server.Workspace, edited)) == "edited while stopped", 60);
        }

        [Fact]
        public void ARefusedStartSaysWhyAndExitsWithAnError()
        {
            // The client runs as its own dotnet process, because the exit code and standard error
            // can only be checked that way.
            var start = new ProcessStartInfo("dotnet") { RedirectStandardError = true };
            foreach (var argument in new[] { Path.Combine(AppContext.BaseDirectory, "SyncLib.Client.dll"), "127.0.0.1", _Server.Settings.SyncPort.ToString(), "docs",
                NewFolder("refused"), "alice", "wrong-token" })
                start.ArgumentList.Add(argument);
            using var program = Process.Start(start);
            // Standard error is read to the end before waiting for exit, so a full pipe cannot
            // keep the process from exiting.
            string error = program.StandardError.ReadToEnd();
            Assert.True(program.WaitForExit(60_000));
            Assert.Equal(1, program.ExitCode);
            // The whole of standard error must be exactly this one line.
            Assert.Equal("SyncLib.Client: AuthenticationFailed", error.Trim());
        }
    }
}
