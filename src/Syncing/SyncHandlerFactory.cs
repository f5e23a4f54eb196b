/*
 * Singleton factory that turns a compare event into a handler by reflection. GetTypeString builds
 * a full type name from the event's fields, and CreateHandler instantiates that type with the
 * event, replicas and log.
 */
using System;
using SyncLib.Database;
using SyncLib.Replica;
using log4net;

namespace SyncLib.Syncing
{
    public class SyncHandlerFactory : ISyncHandlerFactory
    {
        private static readonly object _Syncroot = new Object();
        private static SyncHandlerFactory _Instance = null;
        public static SyncHandlerFactory Instance
        {
            get
            {
                // Double-checked locking: only the first creation takes the lock, and the inner
                // test stops two racing threads from both creating an instance.
                if (_Instance == null)
                {
                    lock (_Syncroot)
                    {
                        if (_Instance == null)
                            _Instance = new SyncHandlerFactory();
                    }
                }

                return _Instance;
            }
        }

        private SyncHandlerFactory() { }

        public ISyncHandler CreateHandler(ICompareEvent pEvent, ILocalReplica pLocal, IRemoteReplica pRemote, ILog syncLog)
        {
            try
            {
                // An unknown name makes Type.GetType return null, so Activator throws, the catch
                // logs it, and the caller gets null. Handler constructors must accept these four
                // arguments in this order.
                return (ISyncHandler)Activator.CreateInstance(Type.GetType(GetTypeString(pEvent)), pEvent, pLocal, pRemote, syncLog);
            }
            catch (Exception e)
            {
                syncLog.Error(string.Format("Error creating handler {0}", e.Message));
                return null;
            }
        }

        private string GetTypeString(ICompareEvent pEvent)
        {
            string action = pEvent.Event.SyncType.ToString();
            // If SyncType renders as RemoteChange, NodeType as File and EventType as New, the name
            // becomes SyncLib.Syncing.Remote.File.New; a conflict flag replaces New with Conflict.
            if(action.Contains("Change"))
                action = action.Replace("Change", "");
            string rtype =  pEvent.Event.EventType.ToString();
            if (pEvent.IsConflict)
                rtype = "Conflict";
            string ntype = pEvent.Event.NodeType.ToString();
            return "SyncLib.Syncing." + action + "." + ntype + "." + rtype;
        }
    }
}
