using SyncLib.Messaging.Messages;

namespace SyncLib.Messaging.Messages.Events.UnSubscribe
{
    /// <summary>
    /// Same name as the Subscribe variant; only the namespace and type byte tell them apart.
    /// </summary>
    public class WorkspaceUpdated : UnSubscribeMessage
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
