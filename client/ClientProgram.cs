/*
 * Checks for exactly six arguments with a numeric port, then sets up the container with the given
 * account as its only archive account. It then starts a SyncFolder and keeps it running until
 * Ctrl-C, when leaving the using block disposes it. It exits with 2 on bad usage, 1 when the
 * folder cannot start, and 0 after a stop.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using log4net.Core;
using SyncLib.Ioc;
using SyncLib.Utilities;

namespace SyncLib.Client
{
    /// <summary>
    /// The sync client: keeps a folder in sync with a server workspace until Ctrl-C
    /// </summary>
    public static class ClientProgram
    {
        public static int Main(string[] args)
        {
            if (args.Length != 6 || !int.TryParse(args[1], out int port))
            {
                Console.Error.WriteLine("usage: SyncLib.Client <host> <port> <workspace> <folder> <account> <token>");
                return 2;
            }
            ConsoleLog.Configure(Level.Info);

            SynclibContainer.Setup(() => SynclibContainer.CreateContainer<ClientEventInfo>(new List<string> { args[4] }));
            var stop = new ManualResetEventSlim();
            // Setting Cancel keeps the process alive after Ctrl-C, so Main gets past Wait and
            // disposes the folder.
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            SyncFolder folder;
            try
            {
                folder = new SyncFolder(args[0], port, args[2], args[3], args[4], args[5]);
            }
            catch (Exception e)
            {
                // a refused start: say why in one line
                var cause = e is AggregateException ? e.InnerException : e;
                // A SyncException with an empty message, such as the one Auth throws, prints ":
                // AuthenticationFailed", and TrimStart reduces this to "AuthenticationFailed".
                Console.Error.WriteLine("SyncLib.Client: " + (cause is SyncException refused ? (refused.Message + ": " + refused.Code).TrimStart(':', ' ') : cause.Message));
                return 1;
            }
            using (folder)
            {
                stop.Wait();
            }
            return 0;
        }
    }
}
