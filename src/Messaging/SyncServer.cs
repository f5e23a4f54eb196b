using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using log4net;
using SSLTcpLib.Server;
using SyncLib.Messaging.Messages;

namespace SyncLib.Messaging
{
    /// <summary>
    /// Static hub with two listeners. The sync port takes a certificate and serves clients; the
    /// server port serves server notifications. Both raise the same connect handler.
    /// </summary>
    public static class SyncServer
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static SSLTcpServer _objSyncServer;
        private static SSLTcpServer _objNotificationServer;
        public static List<ISyncClient> _lstClients = new List<ISyncClient>();
        public static List<ISyncClient> _lstServers = new List<ISyncClient>();

        public static event MessageReceived messageReceived;

        public static void Start(int pPort, int pServerPort, string pCertPath, string pCertPassword)
        {
            Log.Info("Starting server...");
            _objSyncServer = new SSLTcpServer(IPAddress.Any, pPort, pCertPath, pCertPassword);
            _objSyncServer.clientConnected += _objSyncServer_clientConnected;
            _objSyncServer.Start();
            _objNotificationServer = new SSLTcpServer(IPAddress.Any, pServerPort);
            _objNotificationServer.clientConnected += _objSyncServer_clientConnected;
            _objNotificationServer.Start();
        }

        private static void _objSyncServer_clientConnected(SSLTcpLib.Server.MessageHandler pClient)
        {
            // Connections arriving after Stop has begun are neither wrapped nor registered, so the
            // lists Stop walks stop growing.
            if (_blnShuttingDown)
                return;

            var objSyncClient = new SyncClient(pClient);
            // A connection counts as a server only when it arrived on the notification listener's
            // port. If both ports were equal, every connection would be treated as a server.
            if (pClient.Context.ServerEndPoint.Port == _objNotificationServer.Port)
            {
                Log.Info("New server connection " + objSyncClient.ID);
                // The disconnect handler reads this type to pick which list to remove the
                // connection from.
                objSyncClient.AuthContext.Type = AuthType.ServerNotification;
                objSyncClient.disconnected += ObjSyncClient_disconnected;
                objSyncClient.messageReceived += objSyncClient_messageReceived;
                // Both lists are locked on themselves, and Stop and the disconnect handler take
                // the same locks.
                lock (_lstServers) _lstServers.Add(objSyncClient);
                Log.Info("Current server connections " + _lstServers.Count);
            }
            else
            {
                Log.Info("New client connection " + pClient.ID);
                objSyncClient.disconnected += ObjSyncClient_disconnected;
                objSyncClient.messageReceived += objSyncClient_messageReceived;
                lock (_lstClients) _lstClients.Add(objSyncClient);
                Log.Info("Current client connections: " + _lstClients.Count);
            }
        }

        private static void objSyncClient_messageReceived(ISyncClient pClient, Message pMessage)
        {
            // Messages from clients and servers all go to this single event. Subscribers tell them
            // apart by pClient.AuthContext.Type.
            messageReceived?.Invoke(pClient, pMessage);
        }

        private static void ObjSyncClient_disconnected(ISyncClient pClient)
        {
            // Handlers are detached before Close, so a disconnect raised again during Close does
            // not re-enter here.
            pClient.disconnected -= ObjSyncClient_disconnected;
            pClient.messageReceived -= objSyncClient_messageReceived;
            pClient.Close();

            // Any type other than Client is treated as a server connection.
            if (pClient.AuthContext.Type == AuthType.Client)
            {
                lock (_lstClients) _lstClients.Remove(pClient);
            }
            else
            {
                Log.Info("Server disconnected " + pClient.ID);
                lock (_lstServers) _lstServers.Remove(pClient);
                Log.Info("Current server connections " + _lstServers.Count);
            }
        }
        private static bool _blnShuttingDown = false;
        public static void Stop()
        {
            Log.Info("Shutting down server");
            // Set before anything is closed, so connections accepted during shutdown are turned
            // away.
            _blnShuttingDown = true;

            // Server connections and their listener are shut first, then clients and the sync
            // listener.
            lock (_lstServers)
            {
                foreach (var objServer in _lstServers)
                {
                    ((SyncClient)objServer).Close();
                }
            }

            if (_objNotificationServer != null)
                _objNotificationServer.Stop();

            lock (_lstClients)
            {
                foreach (var objServer in _lstClients)
                {
                    ((SyncClient)objServer).Close();
                }
            }

            if (_objSyncServer != null)
                _objSyncServer.Stop();

            Log.Info("Done");
        }
    }
}
