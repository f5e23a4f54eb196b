/*
 * Request reporting the outcome of a sync for a workspace. It carries the SyncResult, the SyncType
 * and an UpdateTimers flag. All of these are set once in the constructor, together with the task
 * ID and the workspace name, and any later change goes through the public setters.
 */
using System;
using System.Runtime.Serialization;
using SyncLib.Messaging.Enum;
using SyncLib.Messaging.Tasks;
using SyncLib.Syncing;

namespace SyncLib.Messaging.Messages.Request
{
    public class SyncReport : RequestMessage
    {
        public SyncReport(Guid pTaskID, string pWorkspaceName, bool pUpdateTimers, SyncResult pSyncResult, SyncType pSyncType)
        {
            TaskID = pTaskID;
            WorkspaceName = pWorkspaceName;
            UpdateTimers = pUpdateTimers;
            SyncResult = pSyncResult;
            SyncType = pSyncType;
        }

        public string WorkspaceName { get; set; }

        [DataMember]
        public bool UpdateTimers { get; set; }

        [DataMember]
        public SyncResult SyncResult { get; set; }

        [DataMember]
        public SyncType SyncType { get; set; }
    }
}
