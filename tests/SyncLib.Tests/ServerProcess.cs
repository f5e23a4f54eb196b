using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json;
using SyncLib.Messaging;
using SyncLib.Messaging.Enum;
using SyncLib.Server;
using Xunit;
using Req = SyncLib.Messaging.Messages.Request;
using Res = SyncLib.Messaging.Messages.Response;

namespace SyncLib.Tests
{
    /// <summary>
    /// The server program run as its own process (a sync registers under the same SyncID on both sides, each
    /// in its own process), with a settings file, certificate and data folder made here
    /// </summary>
    public sealed class ServerProcess : IDisposable
    {
        private readonly Process _Process;
        /// <summary>
        /// set on the thread that reads the process output and polled from the test thread, hence
        /// volatile
        /// </summary>
        private volatile bool _Listening;

        public ServerSettings Settings { get; }

        public string Workspace => Settings.Workspaces["docs"];

        public ServerProcess()
        {
            TestReplica.SetUpContainer();
            string folder = Path.Combine(Path.GetTempPath(), "synclib-process-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            ServerFixture.MakeCertificate(Path.Combine(folder, "server.pfx"), "secret");
            Settings = new ServerSettings
            {
                SyncPort = ServerFixture.FreePort(),
                NotificationPort = ServerFixture.FreePort(),
                CertificatePath = "server.pfx",
                CertificatePassword = "secret",
                DataPath = "data",
                Accounts = new Dictionary<string, string> { { "alice", "alice-token" }, { "bob", "bob-token" }, { "carol", "carol-token" } },
                Workspaces = new Dictionary<string, string> { { "docs", "docs" } },
                Acls = new List<ServerSettings.AclSetting>
                {
                    new ServerSettings.AclSetting { AccountName = "alice", WorkspaceName = "docs", AccessType = "ReadWrite" },
                    new ServerSettings.AclSetting { AccountName = "bob", WorkspaceName = "docs", AccessType = "ReadWrite" }
                }
            };
            string settingsFile = Path.Combine(folder, "server.json");
            File.WriteAllText(settingsFile, JsonConvert.SerializeObject(Settings));
            // read back through Load, so Settings and Workspace hold the paths as the server
            // program gets them from the file
            Settings = ServerSettings.Load(settingsFile);
            // standard output is redirected so the readiness line can be seen
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "SyncLib.Server.dll"));
            start.ArgumentList.Add(settingsFile);
            _Process = Process.Start(start);
            // the handler is attached before reading starts so the "Listening on" line cannot be
            // missed; a process start is allowed 60 seconds
            _Process.OutputDataReceived += (sender, e) => { if (e.Data != null && e.Data.Contains("Listening on")) _Listening = true; };
            _Process.BeginOutputReadLine();
            TestReplica.WaitFor(() => _Listening, 60);
        }

        /// <summary>
        /// A client signed in with the account, its pulls answered through the dispatcher as the client program does
        /// </summary>
        public SyncClient SignIn(string pAccount, Guid pLocationId)
        {
            var info = new ClientInfo(pLocationId.ToString(), new Version(1, 0), LocationType.Desktop, pAccount);
            // MessageHandler.Handle answers the server's requests to this client
            return ServerFixture.Authenticate(ServerFixture.Connect("127.0.0.1", Settings.SyncPort, info, MessageHandler.Handle), pAccount);
        }

        public void Dispose()
        {
            // Kill(true) ends the whole process tree; the wait lets ports and files go before the
            // run goes on
            if (!_Process.HasExited)
                _Process.Kill(true);
            _Process.WaitForExit();
        }
    }

    [CollectionDefinition("server process")]
    public class ServerProcessCollection : ICollectionFixture<ServerProcess>
    {
    }
}
