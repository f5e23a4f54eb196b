using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using SyncLib.Ioc;
using SyncLib.Messaging;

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
            ConfigureLogging(Level.Info);
            var settings = ServerSettings.Load(args.Length > 0 ? args[0] : "server.json");
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, context => { context.Cancel = true; stop.Set(); });
            Start(settings);
            Log.Info($"Listening on sync port {settings.SyncPort} and notification port {settings.NotificationPort}");
            stop.Wait();
            Stop();
            return 0;
        }

        public static void ConfigureLogging(Level pLevel)
        {
            var appender = new ConsoleAppender { Layout = new PatternLayout("%date %-5level %logger - %message%newline") };
            appender.ActivateOptions();
            var repository = LogManager.GetRepository(Assembly.GetExecutingAssembly());
            BasicConfigurator.Configure(repository, appender);
            ((Hierarchy)repository).Root.Level = pLevel;
        }

        /// <summary>
        /// Sets up the container, then starts SyncServer with the dispatcher on its messages
        /// </summary>
        public static void Start(ServerSettings pSettings)
        {
            Directory.CreateDirectory(pSettings.DataPath);
            SynclibContainer.Setup(() => SynclibContainer.CreateContainer<ServerEventInfo>(new List<string>()));
            SyncServer.messageReceived += MessageHandler.Handle;
            SyncServer.Start(pSettings.SyncPort, pSettings.NotificationPort, pSettings.CertificatePath, pSettings.CertificatePassword);
        }

        public static void Stop()
        {
            SyncServer.messageReceived -= MessageHandler.Handle;
            SyncServer.Stop();
        }
    }
}
