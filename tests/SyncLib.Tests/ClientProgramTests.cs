using System;
using System.IO;
using SyncLib.Client;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SyncLib.Tests
{
    [Collection("server process")]
    public class ClientProgramTests
    {
        private readonly ServerProcess _Server;

        public ClientProgramTests(ServerProcess pServer)
        {
            _Server = pServer;
        }

        private SyncFolder Start(string pAccount, string pFolder) =>
            new SyncFolder("127.0.0.1", _Server.Settings.SyncPort, "docs", pFolder, pAccount, pAccount + "-token");

        [Fact]
        public void ChangesInOneFolderReachTheOther()
        {
            string one = Path.Combine(Path.GetTempPath(), "synclib-one-" + Guid.NewGuid().ToString("N"));
            string two = Path.Combine(Path.GetTempPath(), "synclib-two-" + Guid.NewGuid().ToString("N"));
            using var first = Start("alice", one);
            using var second = Start("bob", two);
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
            Assert.True(Directory.Exists(Path.Combine(two, "notes")));
        }
    }
}
