/*
 * Keeps a process-wide registry of active syncs keyed by SyncID, each bundling a client with its
 * local and remote replicas. Adding a sync subscribes to its client's disconnected event. Removal,
 * whether explicit or triggered by that event, unsubscribes the sync and drops it. All access
 * locks the dictionary.
 */
using SyncLib.Messaging;
using SyncLib.Replica;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SyncLib.Syncing
{
    public class Sync
    {
        public string SyncID { get; private set; }
        public ISyncClient Client { get; private set; }
        public ILocalReplica LocalReplica { get; private set; }
        public IRemoteReplica RemoteReplica { get; private set; }

        public Sync(string pSyncID, ISyncClient pClient, ILocalReplica pLocalReplica, IRemoteReplica pRemoteReplica)
        {
            SyncID = pSyncID;
            Client = pClient;
            LocalReplica = pLocalReplica;
            RemoteReplica = pRemoteReplica;
        }
    }

    public static class SyncManager
    {
        private static Dictionary<String, Sync> _dicSyncs = new Dictionary<string, Sync>();

        public static void Add(Sync pSync)
        {
            lock (_dicSyncs)
            {
                // A duplicate ID replaces the old entry. Remove takes the same lock again, which a
                // Monitor allows on the same thread, and it unsubscribes the old client first.
                if (_dicSyncs.ContainsKey(pSync.SyncID))
                    Remove(pSync.SyncID);

                _dicSyncs.Add(pSync.SyncID, pSync);
                _dicSyncs[pSync.SyncID].Client.disconnected += Client_Disconnected;
            }
        }

        public static void Remove(Sync pSync)
        {
            Remove(pSync.SyncID);
        }

        public static void Remove(string pSyncID)
        {
            lock (_dicSyncs)
            {
                if (_dicSyncs.ContainsKey(pSyncID))
                {
                    _dicSyncs[pSyncID].Client.disconnected -= Client_Disconnected;
                    _dicSyncs.Remove(pSyncID);
                }
            }
        }

        private static void Client_Disconnected(SyncClient pClient)
        {
            lock (_dicSyncs)
            {
                // FirstOrDefault on a dictionary yields a default pair with a null Key when no
                // client matches, which the check below treats as nothing to remove.
                var foundPair =
                    _dicSyncs
                        .Where(s => s.Value.Client.ID == pClient.ID)
                        .FirstOrDefault();

                if (foundPair.Key != null && _dicSyncs.ContainsKey(foundPair.Key))
                {
                    _dicSyncs[foundPair.Key].Client.disconnected -= Client_Disconnected;
                    _dicSyncs.Remove(foundPair.Key);
                }            
            }
        }

        public static Sync Get(Guid pTaskID)
        {
            lock (_dicSyncs)
            {
                // Lookup uses the Guid's default ToString form, so it only finds syncs whose
                // SyncID was stored in that lowercase hyphenated form.
                if (_dicSyncs.ContainsKey(pTaskID.ToString()))
                    return _dicSyncs[pTaskID.ToString()];
            }

            return null;
        }

        public static List<Sync> Get(string pWorkspaceName)
        {
            lock (_dicSyncs)
                return _dicSyncs.Where(s => s.Value.LocalReplica.WorkspaceName == pWorkspaceName).Select(s => s.Value).ToList();
        }
    }
}
