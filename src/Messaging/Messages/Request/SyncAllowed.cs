/*
 * Request asking whether a sync may run for a workspace, carrying the task ID and the workspace
 * name.
 */
using System;
using SyncLib.Messaging.Enum;
using SyncLib.Syncing;

namespace SyncLib.Messaging.Messages.Request
{
    public class SyncAllowed : RequestMessage
    {
        public SyncAllowed(Guid pTaskID, string pWorkspaceName)
        {
            TaskID = pTaskID;
            WorkspaceName = pWorkspaceName;
        }

        public string WorkspaceName { get; set; }
    }
}
