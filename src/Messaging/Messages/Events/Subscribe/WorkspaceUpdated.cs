using SyncLib.Database;
using SyncLib.Messaging.Messages;

namespace SyncLib.Messaging.Messages.Events.Subscribe
{
    /// <summary>
    /// Shares its class name with the Event and UnSubscribe variants; the type byte selects the
    /// namespace.
    /// </summary>
    public class WorkspaceUpdated : SubscribeMessage
    {

        public string WorkspaceName { get; set; }
        public string Path { get; set; }
        public WorkspaceUpdated(string pWorkspaceName, string pPath)
        {
            WorkspaceName = pWorkspaceName;
            Path = pPath;
        }
    }
}
