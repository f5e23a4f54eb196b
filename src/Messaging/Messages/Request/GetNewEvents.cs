/*
 * Request for the new events of a workspace within a task. The caller sets LastSyncDstamp after
 * construction, and the JSON attribute allows it to be null.
 */
using System;
using Newtonsoft.Json;
using SyncLib.Database;
using SyncLib.Messaging.Enum;

namespace SyncLib.Messaging.Messages.Request
{
    public class GetNewEvents : RequestMessage
    {
        public GetNewEvents(Guid pTaskID, string pWorkspaceName)
        {
            TaskID = pTaskID;
            WorkspaceName = pWorkspaceName;
        }

        [JsonProperty(Required = Required.AllowNull)]
        public DateTime LastSyncDstamp { get; set; }

        public string WorkspaceName { get; set; }
    }
}
