using System;
using System.Collections.Generic;
using System.Linq;
using SyncLib.Database;
using SyncLib.Ioc;
using SyncLib.Messaging.Enum;
using Unity;

namespace SyncLib.Messaging.Messages.Events.Handlers
{
    /// <summary>
    /// Subscribers are kept by workspace name, then by path, with a list of clients per path. Every
    /// method takes locks in the same order: whole map, then workspace, then path list.
    /// </summary>
    public class WorkspaceUpdatedHandler : MessageEventHandler
    {
        private Dictionary<string, Dictionary<string, List<SyncClient>>> _lstListeners = new Dictionary<string, Dictionary<string, List<SyncClient>>>();

        public bool Subscribe(SyncClient pClient, Subscribe.WorkspaceUpdated pArgs)
        {
            // Arguments, authentication and read access are checked before any lock is taken, so
            // the database query never runs under the listener locks.
            if (!Validate(pClient, pArgs))
                return false;

            lock (_lstListeners)
            {
                if (!_lstListeners.ContainsKey(pArgs.WorkspaceName))
                {
                    _lstListeners.Add(pArgs.WorkspaceName, new Dictionary<string, List<SyncClient>>());
                }

                lock (_lstListeners[pArgs.WorkspaceName])
                {
                    if (!_lstListeners[pArgs.WorkspaceName].ContainsKey(pArgs.Path))
                    {
                        _lstListeners[pArgs.WorkspaceName].Add(pArgs.Path, new List<SyncClient>());
                    }

                    lock (_lstListeners[pArgs.WorkspaceName][pArgs.Path])
                    {
                        // A client is added once per workspace and path. The handlers are attached
                        // only when it is added, so a client in several entries has them attached
                        // once per entry, and UnSubscribe detaches one pair per entry removed.
                        if (!_lstListeners[pArgs.WorkspaceName][pArgs.Path].Contains(pClient))
                        {
                            // When the client disconnects or loses its auth context,
                            // UnSubscribeClient drops all of its subscriptions.
                            pClient.disconnected += UnSubscribeClient;
                            pClient.AuthContext.authContextRemoved += UnSubscribeClient;
                            _lstListeners[pArgs.WorkspaceName][pArgs.Path].Add(pClient);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Empty path lists and empty workspaces are pruned, so the map holds no empty entries.
        /// Returns true even when nothing matched.
        /// </summary>
        public bool UnSubscribe(SyncClient pClient, UnSubscribe.WorkspaceUpdated pArgs)
        {
            lock (_lstListeners)
            {
                if (_lstListeners.ContainsKey(pArgs.WorkspaceName))
                {
                    lock (_lstListeners[pArgs.WorkspaceName])
                    {
                        if (_lstListeners[pArgs.WorkspaceName].ContainsKey(pArgs.Path))
                        {
                            if (_lstListeners[pArgs.WorkspaceName][pArgs.Path].Contains(pClient))
                            {
                                pClient.disconnected -= UnSubscribeClient;
                                pClient.AuthContext.authContextRemoved -= UnSubscribeClient;
                                _lstListeners[pArgs.WorkspaceName][pArgs.Path].Remove(pClient);
                            }

                            if (_lstListeners[pArgs.WorkspaceName][pArgs.Path].Count == 0)
                            {
                                _lstListeners[pArgs.WorkspaceName].Remove(pArgs.Path);
                            }
                        }
                        if (_lstListeners[pArgs.WorkspaceName].Count == 0)
                        {
                            lock (_lstListeners)
                            {
                                _lstListeners.Remove(pArgs.WorkspaceName);
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// The originating location (LocationID) is skipped. A client subscribed to several paths
        /// of the workspace is collected once per path and receives the event that many times.
        /// </summary>
        public void Notify(Event.WorkspaceUpdated pEvent)
        {
            List<SyncClient> lstClient = new List<SyncClient>();
            lock (_lstListeners)
            {
                if (_lstListeners.ContainsKey(pEvent.WorkspaceName))
                {
                    lock (_lstListeners[pEvent.WorkspaceName])
                    {
                        foreach (var objPath in _lstListeners[pEvent.WorkspaceName])
                        {
                            lock (objPath.Value)
                            {
                                foreach (var objClient in objPath.Value)
                                {
                                    if (pEvent.LocationID != objClient.ClientInfo.ID)
                                    {
                                        Log.Info("Sending Update to " + objClient.ClientInfo.ID);
                                        lstClient.Add(objClient);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Events are sent after all locks are released, so a slow send does not block
            // subscribing or unsubscribing.
            foreach (var objClient in lstClient)
            {
                // A failure for one client is logged and does not stop delivery to the rest.
                try
                {
                    objClient.raiseEvent(pEvent);
                }
                catch (Exception objException)
                {
                    Log.Error("Unable to notify client " + objClient.ID);
                    Log.Error(objException);
                }
            }
        }

        /// <summary>
        /// Clients are matched by ClientInfo.ID, not by object, so every connection with that
        /// location ID is affected. Matches are collected first and removed afterwards, because
        /// UnSubscribe changes the dictionaries being enumerated here.
        /// </summary>
        private void UnSubscribeClient(ISyncClient pClient)
        {
            Log.Debug("Client " + pClient.ID + " Removing from subscribed clients if needed");

            List<Item> lstItem = new List<Item>();
            lock (_lstListeners)
            {
                foreach (var objWorkspace in _lstListeners)
                {
                    string strWorkspace = objWorkspace.Key;
                    lock (objWorkspace.Value)
                    {
                        foreach (var objPath in objWorkspace.Value)
                        {
                            string strPath = objPath.Key;
                            lock (objPath.Value)
                            {
                                foreach (var objMessageClient in objPath.Value)
                                {
                                    if (objMessageClient.ClientInfo.ID == pClient.ClientInfo.ID)
                                    {
                                        //Client has multiple accounts and is still connected
                                        if (pClient.Status != ConnectionStatus.Disconnected && objMessageClient.AuthContext.GetAccounts().Count() > 1)
                                        {
                                            using (var objUow = SynclibContainer.Get().Resolve<IDataOwnageUnitOfWork>())
                                            {
                                                if (objUow.Acls.HasAccessOnWorkspace(strWorkspace,objMessageClient.AuthContext.GetAccounts(),strPath,RequiredAccess.ReadOnly))
                                                    break; //Don't remove a user if he has multiple accounts, and one of them has permission on the folder
                                            }
                                        }
                                        lstItem.Add(new Item(strWorkspace,strPath,objMessageClient));  
                                    }
                                }
                            }
                        }
                    }
                }
            }
            Log.Debug("Client " + pClient.ID + " " + lstItem.Count + " subscriptions to remove");

            foreach (var objItem in lstItem)
            {
                UnSubscribe(objItem.Client,new UnSubscribe.WorkspaceUpdated(objItem.WorkspaceName,objItem.Path));
            }
        }

        /// <summary>
        /// Diagnostic dump with one line per subscription, e.g. "Workspace 'A' path '/x' client
        /// '&lt;id&gt;'".
        /// </summary>
        public override List<string> Info()
        {
            List<string> lstReply = new List<string>();
            lock (_lstListeners)
            {
                foreach (var objWorkspace in _lstListeners)
                {
                    lock (objWorkspace.Value)
                    {
                        foreach (var objPath in objWorkspace.Value)
                        {
                            lock (objPath.Value)
                            {

                                foreach (var objClient in objPath.Value)
                                {
                                    lstReply.Add("Workspace '" + objWorkspace.Key + "' path '" + objPath.Key + "' client '" + objClient.ID + "'");
                                }
                            }
                        }
                    }
                }
            }
            return lstReply;
        }

        /// <summary>
        /// Snapshot of one subscription to remove, taken while the locks are held.
        /// </summary>
        private class Item
        {
            public string WorkspaceName { get; private set; }
            public string Path { get; private set; }
            public SyncClient Client { get; private set; }

            public Item(string pWorkspace, string pPath, SyncClient pClient)
            {
                WorkspaceName = pWorkspace;
                Path = pPath;
                Client = pClient;
            }
        }

        /// <summary>
        /// Rejects missing arguments, an empty workspace name, a client with no accounts, and
        /// accounts lacking read-only access on the workspace path.
        /// </summary>
        private bool Validate(SyncClient pClient, Subscribe.WorkspaceUpdated pArgs)
        {
            if (pArgs == null || String.IsNullOrEmpty(pArgs.WorkspaceName))
            {
                Log.Error("Invalid arguments provided");
                return false;
            }

            if (pClient.AuthContext == null || pClient.AuthContext.GetAccounts().Count() == 0)
            {
                Log.Error("Subscribing while not authenticated: " + pClient.ID + " on " + pArgs.WorkspaceName);
                return false;
            }

            using (var objUow = SynclibContainer.Get().Resolve<IDataOwnageUnitOfWork>())
            {
                if (!objUow.Acls.HasAccessOnWorkspace(pArgs.WorkspaceName,pClient.AuthContext.GetAccounts(), pArgs.Path, RequiredAccess.ReadOnly))
                {
                    Log.Error("User has no permissions for this vault");
                    return false;
                }
            }

            return true;
        }
    }
}
