using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using SyncLib.Messaging;
using SyncLib.Messaging.Enum;
using SyncLib.Server;
using Xunit;

namespace SyncLib.Tests
{
    /// <summary>
    /// One server for the whole test run (SyncServer is static), started through the server program's
    /// wiring on free loopback ports with a certificate made here
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        public ServerSettings Settings { get; }

        public ServerFixture()
        {
            // a new folder per run, so no certificate or workspace content of an earlier run is
            // picked up
            string folder = Path.Combine(Path.GetTempPath(), "synclib-server-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            MakeCertificate(Path.Combine(folder, "server.pfx"), "secret");
            Settings = new ServerSettings
            {
                SyncPort = FreePort(),
                NotificationPort = FreePort(),
                CertificatePath = Path.Combine(folder, "server.pfx"),
                CertificatePassword = "secret",
                DataPath = TestReplica.DataPath,
                Accounts = new Dictionary<string, string> { { "alice", "alice-token" }, { "bob", "bob-token" } },
                Workspaces = new Dictionary<string, string> { { "docs", Path.Combine(folder, "docs") }, { "other", Path.Combine(folder, "other") } },
                Acls = new List<ServerSettings.AclSetting>
                {
                    new ServerSettings.AclSetting { AccountName = "alice", WorkspaceName = "docs", AccessType = "ReadWrite" },
                    new ServerSettings.AclSetting { AccountName = "bob", WorkspaceName = "docs", AccessType = "ReadOnly" }
                }
            };
            // the container goes up before the server starts; TestReplica sets it up only once per
            // process
            TestReplica.SetUpContainer();
            ServerProgram.Start(Settings);
        }

        /// <summary>
        /// A self-signed certificate for localhost in a PKCS#12 file
        /// </summary>
        internal static void MakeCertificate(string pPath, string pPassword)
        {
            // 2048-bit RSA with SHA-256, valid from a day before now to a day after, which covers
            // one run
            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            using var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
            File.WriteAllBytes(pPath, certificate.Export(X509ContentType.Pfx, pPassword));
        }

        /// <summary>
        /// port 0 lets the system pick a free loopback port; the listener is stopped again so the
        /// server can bind it
        /// </summary>
        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// A client connected to the server at pHost:pPort, its other messages handed to pOnMessage
        /// </summary>
        internal static SyncClient Connect(string pHost, int pPort, ClientInfo pInfo, MessageReceived pOnMessage = null)
        {
            var client = new SyncClient();
            if (pOnMessage != null)
                client.messageReceived += pOnMessage;
            // the connect is not awaited; the status is polled instead, with a TimeoutException
            // after 20 seconds
            client.ConnectAsync(pHost, pPort, pInfo, null);
            TestReplica.WaitFor(() => client.Status == ConnectionStatus.Connected);
            return client;
        }

        /// <summary>
        /// Signs the client in with the account and the token the settings give it
        /// </summary>
        internal static SyncClient Authenticate(SyncClient pClient, string pAccount)
        {
            // every account's token is its name plus "-token", as both fixtures set them; a
            // refused sign-in comes out of Wait as an AggregateException
            pClient.Request<SyncLib.Messaging.Messages.Response.ACK>(new SyncLib.Messaging.Messages.Request.Auth(pAccount, pAccount + "-token")).Wait();
            return pClient;
        }

        /// <summary>
        /// A client connected to the sync port (or, with pNotification, to the plain notification port)
        /// </summary>
        public SyncClient Connect(string pLocationId = null, bool pNotification = false)
        {
            // each call gets a new location ID unless one is given; on the notification port the
            // client presents as a server location
            var info = new ClientInfo(pLocationId ?? Guid.NewGuid().ToString(), new Version(1, 0), pNotification ? LocationType.Server : LocationType.Desktop, "test");
            return pNotification
                ? Connect("ws://127.0.0.1", Settings.NotificationPort, info)
                : Connect("127.0.0.1", Settings.SyncPort, info);
        }

        /// <summary>
        /// A client of the sync port signed in with the account
        /// </summary>
        public SyncClient SignIn(string pAccount) => Authenticate(Connect(), pAccount);

        public void Dispose()
        {
            // the static server is stopped once, after every test of the collection
            ServerProgram.Stop();
        }
    }

    /// <summary>
    /// test classes in the "server" collection share this fixture and do not run in parallel with
    /// each other
    /// </summary>
    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
