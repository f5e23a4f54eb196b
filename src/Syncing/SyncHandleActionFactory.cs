/*
 * Lazily created singleton that chooses the action class for a handler from its event. The node
 * type and event type are joined into a key such as "Directory.Deleted". The switch maps each
 * known key to a new action that shares the given handler and token.
 */
namespace SyncLib.Syncing
{
    using System.IO;

    using log4net;

    using SyncLib;
    using SyncLib.Messaging;
    using SyncLib.Replica;
    using SyncLib.Utilities;

    public class SyncHandleActionFactory : ISyncHandleActionFactory
    {
        #region Singleton
        //-----------------------------------------------------------------------
        private static object _Syncroot = new object();
        private static SyncHandleActionFactory _Instance = null;

        public static SyncHandleActionFactory Instance
        {
            get
            {
                // Double-checked locking: the second null test inside the lock stops two threads
                // that both passed the first test from each creating an instance.
                if (_Instance == null)
                    lock (_Syncroot)
                        if (_Instance == null)
                            _Instance = new SyncHandleActionFactory();

                return _Instance;
            }
        }
        #endregion

        #region Public methods

        private SyncHandleActionFactory()
        {
        }

        public ISyncHandleAction CreateAction(ISyncHandler handler, System.Threading.CancellationToken token)
        {           
            NodeType nodeType = handler.CompareEvent.Event.GetNodeType();
            EventType eventType = handler.CompareEvent.Event.GetEventType();
            // Any node type other than Directory is treated as a file.
            string nodeTypeName = nodeType == NodeType.Directory ? "Directory" : "File";

            // Example: a directory node with a Deleted event gives the key "Directory.Deleted" and
            // so a DeletedDirectorySyncHandleAction.
            switch (string.Format("{0}.{1}", nodeTypeName, eventType.ToString()))
            {
                case "Directory.New":
                    return new CreateDirectorySyncHandleAction(handler, token);

                case "Directory.Deleted":
                    return new DeletedDirectorySyncHandleAction(handler, token);

                case "Directory.DataUpdated":
                case "Directory.PropertiesUpdated":
                    return new DirectorySyncHandleAction(handler, token);
                case "File.Deleted":
                    return new DeleteSyncFileHandleAction(handler, token);

                case "File.New":
                    return new CreateFileSyncHandleAction(handler, token);

                case "File.DataUpdated":
                case "File.PropertiesUpdated":
                    return new SyncFileHandleAction(handler, token);

                // Combinations not listed yield null, so callers must check the result before
                // executing or linking it.
                default:
                    return null;
            }
        }

        #endregion
    }
}
