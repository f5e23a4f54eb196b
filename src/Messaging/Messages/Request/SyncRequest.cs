/*
 * Request to start a sync for a named workspace. Unlike most requests here, it sets no task ID.
 */
using SyncLib.Messaging.Enum;
using SyncLib.Syncing;

namespace SyncLib.Messaging.Messages.Request
{
    public class SyncRequest : RequestMessage
    {
        public SyncRequest(string pWorkspaceName)
        {
            WorkspaceName = pWorkspaceName;
        }

        public string WorkspaceName { get; set; }
    }
}
