/*
 * Request to update the archive of a workspace within a task, carrying only the task ID and the
 * workspace name.
 */
using System;
using SyncLib.Messaging.Enum;

namespace SyncLib.Messaging.Messages.Request
{
    public class UpdateArchive : RequestMessage
    {
        public UpdateArchive(Guid pTaskID, string pWorkspaceName)
        {
            TaskID = pTaskID;
            WorkspaceName = pWorkspaceName;
        }

        public string WorkspaceName { get; set; }
    }
}
