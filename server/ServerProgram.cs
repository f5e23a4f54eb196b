/*
 * Runs the server. It loads settings from the first argument or server.json and builds the
 * container. It writes the settings' workspaces and ACLs to the DataOwnage database and starts
 * SyncServer with MessageHandler on its messages. Then it waits for Ctrl-C or SIGTERM before
 * unhooking the handler and stopping. The container must be set up before Start, because
 * WriteDataOwnage resolves its unit of work from SynclibContainer. SignInService receives its
 * accounts before SyncServer starts accepting requests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using log4net;
using log4net.Core;
using DB.Context;
using SyncLib.Database;
using SyncLib.Ioc;
using SyncLib.Messaging;
using SyncLib.Replica;
using SyncLib.Utilities;
using Unity;
using Unity.Injection;

namespace SyncLib.Server
{
    /// <summary>
    /// The sync server: starts SyncServer on the settings' ports and hands its messages to the dispatcher
    /// </summary>
    public static class ServerProgram
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ServerProgram));

        public static int Main(string[] args)
        {
            ConsoleLog.Configure(Level.Info);
            var settings = ServerSettings.Load(args.Length > 0 ? args[0] : "server.json");
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            // Cancelling the signal keeps the runtime from ending the process, so Stop still runs.
            // The using declaration keeps the registration until Main returns.
            using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, context => { context.Cancel = true; stop.Set(); });
            SynclibContainer.Setup(() => CreateContainer(settings));
            Start(settings);
            Log.Info($"Listening on sync port {settings.SyncPort} and notification port {settings.NotificationPort}");
            stop.Wait();
            Stop();
            return 0;
        }

        /// <summary>
        /// The server's container: the archive registrations with ServerEventInfo, and the DataOwnage database
        /// </summary>
        public static IUnityContainer CreateContainer(ServerSettings pSettings)
        {
            // The server passes no accounts, so its archive data factory is built with an empty
            // list.
            var container = SynclibContainer.CreateContainer<ServerEventInfo>(new List<string>());
            RegisterServerData(container, pSettings);
            return container;
        }

        /// <summary>
        /// The DataOwnage database and the workspace replicas, under the settings' data folder
        /// </summary>
        public static void RegisterServerData(IUnityContainer pContainer, ServerSettings pSettings)
        {
            Directory.CreateDirectory(pSettings.DataPath);
            var info = new SqliteInfo(Path.Combine(pSettings.DataPath, "dataownage.db"));
            // Without a lifetime manager, Unity builds a new unit of work on the same
            // dataownage.db file for each Resolve.
            pContainer.RegisterType<IDataOwnageUnitOfWork, SqliteDataOwnageUnitOfWork>(new InjectionConstructor(info));
            // A single factory instance serves every workspace replica request.
            pContainer.RegisterInstance<ILocalReplicaFactory>(new WorkspaceReplicaFactory(pSettings.DataPath));
        }

        /// <summary>
        /// Writes the settings' workspaces and ACLs into the DataOwnage database, then starts SyncServer
        /// with the dispatcher on its messages
        /// </summary>
        public static void Start(ServerSettings pSettings)
        {
            SignInService.SetAccounts(pSettings.Accounts);
            WriteDataOwnage(pSettings);
            // The dispatcher is attached before SyncServer starts, so messages from the first
            // connections are already handled.
            SyncServer.messageReceived += MessageHandler.Handle;
            SyncServer.Start(pSettings.SyncPort, pSettings.NotificationPort, pSettings.CertificatePath, pSettings.CertificatePassword);
        }

        private static void WriteDataOwnage(ServerSettings pSettings)
        {
            using (var uow = SynclibContainer.Get().Resolve<IDataOwnageUnitOfWork>())
            {
                foreach (var workspace in pSettings.Workspaces)
                {
                    // The workspace folder is created if it is missing.
                    Directory.CreateDirectory(workspace.Value);
                    var row = uow.Workspaces.GetByName(workspace.Key);
                    if (row == null)
                        uow.Workspaces.Add(new Workspace { Name = workspace.Key, Path = workspace.Value, CreationDstamp = DateTime.Now });
                    else
                    {
                        // An existing row keeps its name and creation stamp; only its path follows
                        // the settings.
                        row.Path = workspace.Value;
                        uow.Workspaces.Update(row);
                    }
                }
                // All stored ACLs are replaced by the settings' ACLs. An ACL removed from the file
                // is therefore gone after the next start.
                foreach (var acl in uow.Acls.GetAll())
                    uow.Acls.Remove(acl);
                foreach (var acl in pSettings.Acls)
                    uow.Acls.Add(new Acl { AccountName = acl.AccountName, WorkspaceName = acl.WorkspaceName, AccessType = acl.AccessType, Path = acl.Path ?? "" });
                // A single Complete commits the workspace and ACL changes together.
                uow.Complete();
            }
        }

        public static void Stop()
        {
            // The handler is detached before the server stops.
            SyncServer.messageReceived -= MessageHandler.Handle;
            SyncServer.Stop();
        }
    }
}
